namespace Culture_Models.Models;

/// <summary>
/// The scene names sent to the analytics count, and the count of users per scene that comes back.
/// </summary>
public class PostSceneList
{
    public List<string> SceneList { get; set; } = new();
}

public class ExperienceCount
{
    public string SceneName { get; set; } = "";

    public int UserCount { get; set; }
}
