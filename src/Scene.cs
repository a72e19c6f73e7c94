using System.Collections.Generic;

/// <summary>
/// A named part of the demo that the schedule switches to; it hands its cue and time to its
/// actors and draws them in the order they were added.
/// </summary>
public class Scene
{
    private string name;
    protected Dictionary<int, Actor> actors = new Dictionary<int, Actor>();

    public string Name
    {
        get { return name; }
    }

    public Scene(string name)
    {
        this.name = name;
    }

    public void AddActor(Actor actor)
    {
        actors.Add(actor.Id, actor);
    }

    /// <summary>
    /// Actors that were loaded before, by Program or by another scene that shares them, are
    /// left as they are.
    /// </summary>
    public virtual void Load()
    {
        foreach (Actor a in actors.Values)
        {
            if (!a.IsLoaded)
                a.Load("");
        }
    }

    public virtual void Update(int cue, long time)
    {
        foreach (Actor a in actors.Values)
        {
            a.Update(name, cue, time);
        }
    }

    public virtual void Render()
    {
        foreach (Actor a in actors.Values)
        {
            a.Render();
        }
    }

    public virtual void CleanUp()
    {
        foreach (Actor a in actors.Values)
        {
            a.CleanUp();
        }
    }
}
