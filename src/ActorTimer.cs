/// <summary>
/// Tracks time elapsed since the first Update call, along with the latest scene and cue. Beat
/// checks use Update's raw time, a fixed 416 ms beat and the shared static Bpm, so Update must run
/// first. ResetTime restarts only the elapsed count.
/// </summary>
public class ActorTimer {
	private bool has_started = false;
	private long global_time;
	private long time_start;
	private long time_now;

	public long TimeNow {
		get {
			return time_now;}
	}

	private string cur_scene;
	public string CurScene {
		get {
			return cur_scene;
		}
	}

	private int cur_cue;
	public int CurCue {
		get {
			return cur_cue;
		}
	}

	private int ms_between_beats; // Assume 144 bpm, which makes 416 ms, or 16 seconds per 38.5 beats

	public static int Bpm;
	public static int MeasureP;
	public static int MeasureT;

	private static int last_beat;

	public ActorTimer() {
		ms_between_beats = 416;
	}

	public int CurrentBeat() {
		return (int)((global_time + ms_between_beats) * Bpm / 60000f);
	}

	public bool IsOnBeat(int beat_interval = 1, bool overwrite = true) {
		int val = ms_between_beats * beat_interval;
		int mod = (int)((global_time + val/2) % val);
		// True within 18 ms of a point where the time plus half the interval is a multiple of it;
		// for example, 1040 ms with an interval of 416 gives mod 0.
		if(mod < 18 || mod > val - 18){
			return true;
		}
		return false;
	}

	public void Update(string scene, int cue, long time) {
		if(!has_started){
			time_start = time;
			has_started = true;
		}
		global_time = time;
		time_now = time - time_start;
		cur_scene = scene;
		cur_cue = cue;
	}

	public void ResetTime(long global_time) {
		time_start = global_time;
		time_now = 0;
	}
}
