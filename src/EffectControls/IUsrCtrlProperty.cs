/*
 * Effect controls expose a settable property-name list, plus calls to initialise it and refresh
 * their controls.
 */
using static Zalrerel.VelvoniaSDK;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace ElmeZa.UI.EffectControls
{
    public interface IUsrCtrlProperty
    {
        void RefreshAllControls();
        List<string> propertyNames { get; set; }
        void InitPropertyNames();
    }
}
