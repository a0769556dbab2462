namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// This class has no members and is resolved as the single IPw.
    /// </summary>
    public class Pw : IPw
    {
    }
}
