/*
 * Declares IUsrCtrlProperty, through which content pages can be told to refresh.
 */
namespace ElmeZa.UI.ControlWindow.Content
{
    public class WindowConstantDefinition
    {
        public interface IUsrCtrlProperty
        {
            void UpdateUI();
        }
    }
}
