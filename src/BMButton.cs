/*
 * Menu button element: each GUI pass draws a clickable button, and a click runs the same Activate
 * path that device navigation uses.
 */
using UnityEngine;

public class BMButton : SelectableElement {
    public BMButton(DemoMenu form, string label, Rect sizing, ButtonActivate activate)
    {
        this.activate = activate;
        this.form = form;
        this.rect = sizing;
        this.label = label;
    }

    public override void Draw()
    {
        base.Draw();
        if (GUI.Button(rect, label))
        {
            Activate();
        }
    }
}
