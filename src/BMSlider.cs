/*
 * Sensitivity slider element: draws a label with a 0 to 1 slider 16 pixels below it, and while
 * focused takes device navigation directly, where left and right step the value and other strings
 * pass to the form.
 */
using UnityEngine;

public class BMSlider : SelectableElement
{
    public float percent = 0.5f;

    public BMSlider(DemoMenu form, string label, Rect sizing)
    {
        this.form = form;
        this.label = label;
        this.rect = sizing;
    }

    public override void Draw()
    {
        base.Draw();
        GUI.Label(rect, label);
        // rect is moved down only for the slider and restored afterwards, so the stored rect stays
        // the same between frames.
        rect.y += 16;
        percent = GUI.HorizontalSlider(rect, percent, 0, 1);
        rect.y -= 16;
    }

    public void onNavigationString(string navstring)
    {
        switch (navstring)
        {
            case "right":
                percent += 0.05f;
                break;
            case "left":
                percent -= 0.05f;
                break;
            default:
                // Strings other than left and right go to the form, so up and down still move
                // focus away.
                form.onNavigationString(navstring);
                break;
        }
        // Keeps the value in 0 to 1; for example 0.98 plus 0.05 becomes 1.
        percent = Mathf.Clamp01(percent);
        form.output = "Slider Value: " + percent.ToString("F2");
    }

    public override void Focus()
    {
        base.Focus();
        // While focused, device messages go to this slider instead of the form.
        BMConnection.ControllerDevice.Client = this;
    }

    public override void LoseFocus()
    {
        base.LoseFocus();
        BMConnection.ControllerDevice.Client = form;
    }
}
