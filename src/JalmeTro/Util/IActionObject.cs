/*
 * For objects that can drop the actions aimed at a given target.
 */
namespace JalmeTro.Util
{
    public interface IActionObject
    {
        void RemoveActionsWithTarget(object obj);
    }
}
