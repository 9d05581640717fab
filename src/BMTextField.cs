/*
 * Player-name text field element: activating it switches the device to text input seeded with the
 * current text and routes key strings here until a newline hands control back to the form.
 */
using UnityEngine;
using ObtaNo;

public class BMTextField : SelectableElement {
    public BMTextField(DemoMenu form, string label, Rect sizing)
    {
        this.form = form;
        this.label = label;
        this.rect = sizing;
    }

    public override void Activate()
    {
        // The current label is passed as the starting text for device input.
        BMConnection.getInstance().SetControlMode(BMConnection.ControllerDevice, ControlMode.TEXT_INPUT, label);
        BMConnection.ControllerDevice.Client = this;
        form.output = "Editing Player Name";
    }

    public override void Draw()
    {
        base.Draw();
        // Typing through Unity's GUI also edits label, alongside the keys sent by the device.
        label = GUI.TextField(rect, label);
    }

    public void onKeyString(string key)
    {
        // An empty key string acts as backspace, and nothing happens when the text is already
        // empty.
        if (key == string.Empty)
        {
            if (label.Length > 0)
            {
                label = label.Substring(0, label.Length - 1);
            }
        }
        else if (key == "\n")
        {            
            // A newline finishes editing: messages return to the form, and the device goes back to
            // navigation mode.
            BMConnection.ControllerDevice.Client = form;
            BMConnection.getInstance().SetControlMode(BMConnection.ControllerDevice, ControlMode.NAVIGATION, string.Empty);
        }
        else
        {
            label += key;
        }
    }

}
