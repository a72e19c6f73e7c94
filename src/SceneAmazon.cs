/// <summary>
/// Loads each actor in the scene by passing an empty string.
/// </summary>
public class SceneAmazon : Scene {
	public SceneAmazon(string id) : base(id) {}

	public override void Load() {
		foreach (Actor a in actors.Values) {
			a.Load("");
		}
	}
}
