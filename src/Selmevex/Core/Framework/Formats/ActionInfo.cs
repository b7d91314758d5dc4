namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// The recipe action that owns a handler's settings when a recipe visitor walks them.
    /// </summary>
    public class ActionInfo
    {
    }
}
