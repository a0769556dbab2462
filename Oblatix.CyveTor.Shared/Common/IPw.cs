namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// This interface declares no members; CommonOModule registers Pw as its single instance.
    /// </summary>
    public interface IPw
    {
    }
}
