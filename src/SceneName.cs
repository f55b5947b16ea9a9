/// <summary>
/// Scene names handed to the scene loader; each value equals its field name, and fields are static
/// but not readonly.
/// </summary>
public static class SceneName {
  public static string Title = "Title";
  public static string Home = "Home";
  public static string CharaSelect = "CharaSelect";
  public static string Debug = "Debug";
  public static string Scenario = "Scenario";
  public static string ScenarioLine = "ScenarioLine";
  public static string Job = "Job";
  public static string CharaProgress = "CharaProgress";
}
