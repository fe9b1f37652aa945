// Stand-in of the host game's context menus, dialog boxes and colour picker: they keep what is shown so the host's part can press it.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class ContextMenuOptions
{
    public List<ContextMenuButton> Buttons = new List<ContextMenuButton>();
}

public class ContextMenuButton
{
    public string Identity;
    public string Label;
    public string Description;
    public UnityAction[] Actions;

    public ContextMenuButton(string identity, string label, string description, params UnityAction[] actions)
    {
        Identity = identity;
        Label = label;
        Description = description;
        Actions = actions;
    }

    public void Press()
    {
        foreach (UnityAction action in Actions)
        {
            action?.Invoke();
        }
    }
}

public class DialogButton
{
    public string Label;
    public bool CloseOnClick;
    public UnityAction[] Actions;

    public DialogButton(string label, bool closeOnClick, params UnityAction[] actions)
    {
        Label = label;
        CloseOnClick = closeOnClick;
        Actions = actions;
    }
}

public class DialogBox
{
    public string Message;
    public DialogButton[] Buttons;
    public bool IsOpen = true;

    // Presses the button whose label, with or without its rich-text tags, is the text given.
    public void Press(string label)
    {
        Press(System.Array.Find(Buttons, b => b.Label == label || Regex.Replace(b.Label, "<[^>]*>", "") == label));
    }

    public void Press(DialogButton button)
    {
        foreach (UnityAction action in button.Actions)
        {
            action?.Invoke();
        }
        if (button.CloseOnClick)
        {
            Close();
        }
    }

    public void Close()
    {
        IsOpen = false;
        if (DialogBoxManager.Current == this)
        {
            DialogBoxManager.Current = null;
        }
    }
}

public static class DialogBoxManager
{
    // The dialog opened last and still open.
    public static DialogBox Current;

    public static DialogBox Dialog(string message, params DialogButton[] buttons)
    {
        Current = new DialogBox { Message = message, Buttons = buttons };
        return Current;
    }
}

public class ColorpickerDialogBehaviour : MonoBehaviour
{
    private static ColorpickerDialogBehaviour instance;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public UnityEvent<Color> OnApply = new UnityEvent<Color>();
    public UnityEvent OnCancel = new UnityEvent();
    public Color Color;
    public bool IsOpen;

    public static ColorpickerDialogBehaviour Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject dialog = new GameObject("Colour picker");
                instance = dialog.AddComponent<ColorpickerDialogBehaviour>();
                instance.Title = AddText(dialog, "Title");
                instance.Description = AddText(dialog, "Description");
            }
            return instance;
        }
    }

    private static TextMeshProUGUI AddText(GameObject dialog, string name)
    {
        GameObject text = new GameObject(name);
        text.transform.SetParent(dialog.transform);
        return text.AddComponent<TextMeshProUGUI>();
    }

    public void Open(Color initial)
    {
        Color = initial;
        IsOpen = true;
    }

    // The host's part picks a colour and presses Apply.
    public void Apply(Color chosen)
    {
        Color = chosen;
        IsOpen = false;
        OnApply.Invoke(chosen);
    }
}
