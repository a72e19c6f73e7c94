using OpenTK.Graphics.OpenGL;

/// <summary>
/// The egg: the metaball grid is built around the origin, where the camera sits, so this scene
/// steps the view back from it and turns it slowly with the scene's time before drawing its
/// actors.
/// </summary>
public class EggScene : Scene
{
    private ActorTimer timer;

    public EggScene(string name)
        : base(name)
    {
        timer = new ActorTimer();
    }

    public override void Update(int cue, long time)
    {
        base.Update(cue, time);
        timer.Update(Name, cue, time);
    }

    public override void Render()
    {
        GL.PushMatrix();
        // Seven units back puts the grid (-2.5 to 2.5) and the swarm around it between the near
        // and far planes; the view turns 12 degrees a second.
        GL.Translate(0.0f, 0.0f, -7.0f);
        GL.Rotate(timer.TimeNow * 0.012f, 0.0f, 1.0f, 0.0f);
        base.Render();
        GL.PopMatrix();
    }
}
