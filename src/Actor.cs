/// <summary>
/// Something a scene draws: loaded once, then updated with the scene's name, cue and time and
/// rendered every frame.
/// </summary>
public interface Actor
{
    int Id { get; }
    bool IsLoaded { get; }

    void Load(string fn);
    void Update(string scene, int cue, long time);
    void Render();
    void CleanUp();
}
