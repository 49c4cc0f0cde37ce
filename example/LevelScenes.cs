/// <summary>The level scenes and the prefabs they load.</summary>
public static class LevelScenes
{
    public static void Register()
    {
    }
}
