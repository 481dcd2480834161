/*
 * Closing this panel is delegated to ObservableInfoPanel.CloseObservable on the referenced panel.
 */
using VeldeFen.Highwater.UI;
using UnityEngine;

public class ObservableUIInfoPanel : UIPanel
{
    [SerializeField]
    private ObservableInfoPanel observableInfoPanel;
    protected override void ClosePanel()
    {
        observableInfoPanel.CloseObservable();
    }
}
