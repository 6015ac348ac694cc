/// <summary>
/// The five management scores a hover label can show; HoverUIHandler and HoverUIHandlerTutorial
/// switch on it.
/// </summary>
public enum ScoreType
{
    Align,
    Empower,
    Energizer,
    Knowledge,
    Growing
}
