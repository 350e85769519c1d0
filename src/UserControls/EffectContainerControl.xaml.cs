/*
 * Wraps a single effect panel in a grid sized 30 units wider and taller than the panel, and lets
 * callers ask the panels it holds to refresh their controls, either all of them or just the one
 * that owns a given property name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.EffectControls;

namespace ElmeZa.UI.UserControls
{
    public partial class EffectContainerControl : UserControl
    {
        public EffectContainerControl(UserControl effectControl)
        {
            InitializeComponent();

            Width = effectControl.Width + 30;
            Height = effectControl.Height + 30;
            Grid_Content.Children.Add(effectControl);
        }

        // If propName is null, then it will refresh all effect controls in this container.
        public void RefreshEffectPanel(string propName = null)
        {
            // The work is queued on the dispatcher, so it runs asynchronously and the caller does
            // not wait for the refresh to happen.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (propName == null)
                {
                    foreach (var child in Grid_Content.Children)
                    {
                        if (child is IUsrCtrlProperty effectPanel)
                        {
                            effectPanel.RefreshAllControls();
                        }
                    }
                    return;
                }
                else
                {
                    foreach (var child in Grid_Content.Children)
                    {
                        // With a name, only the first child whose propertyNames include it is
                        // refreshed and the loop stops there; a name that no child lists refreshes
                        // nothing.
                        if (child is IUsrCtrlProperty effectPanel && effectPanel.propertyNames.Contains(propName))
                        {
                            effectPanel.RefreshAllControls();
                            return;
                        }
                    }
                }
            }));
        }
    }
}
