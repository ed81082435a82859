/// <summary>
/// Which start script the scene hands to the scenario engine (see GetStartScript).
/// </summary>
public enum ScenarioMode
{
    None,
    Scenario,
    Story,
    ModelTest,
    ScenarioConvertTest,
    Tutorial,
    SwitchStory,
    Information,
    SecretTime,
    Date,
    Costume,
}
