/*
 * Base class for menu elements, holding a label, screen rect, optional callback and owning form.
 * form must be set before Draw or Focus, since both read from it.
 */
using UnityEngine;

public class SelectableElement {
    public bool isSelected { get; set; }
    protected string label;
    protected ButtonActivate activate;

    public DemoMenu form;

    public Rect rect;

    public virtual void Focus()
    {
        isSelected = true;
        form.output = "Over " + label;
    }

	public virtual void LoseFocus()
    {
        isSelected = false;
    }
	
    public virtual void Draw()
    {
        // Only the selected element gets the control name focus, which the form then passes to
        // GUI.FocusControl.
        if (this == form.elements[form.selectedIndex])
        {
            GUI.SetNextControlName("focus");
        }   
    }

    public virtual void Activate()
    {
        // Elements built without a callback do nothing when activated.
        if (activate != null)
        {
            activate();
        }
    }

}
