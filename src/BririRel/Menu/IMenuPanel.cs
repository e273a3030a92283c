/*
 * Menu panels implement resetting the selection to default and refreshing navigation.
 */
namespace BririRel.Menu
{
    public interface IMenuPanel
    {
        void SetSelectionToDefault();
        void UpdateNavigation();
    }
}
