/*
 * Opens the shared colour picker with a callback, and shows a long list of dialog buttons as pages
 * that the user moves through with Previous and Next buttons. All navigation buttons of one paged
 * dialog share a single page index captured in their closures, so they always agree on which page
 * is showing.
 */
using System.Collections.Generic;
using System.Linq;

namespace MELDETIX.Tools
{
    public static class DialogueUtils
    {
        public static void OpenColourInputDialog(UnityEngine.Color initialValue, string title, string description, System.Action<UnityEngine.Color> setValueFunction)
        {
            ColorpickerDialogBehaviour colourPicker = ColorpickerDialogBehaviour.Instance;
            colourPicker.Title.text = title;
            colourPicker.Description.text = description;
            colourPicker.Open(initialValue);
            // Listeners are cleared before adding the new one because the picker is a shared
            // instance, so callbacks from earlier calls would otherwise also fire on Apply.
            colourPicker.OnApply.RemoveAllListeners();
            colourPicker.OnCancel.RemoveAllListeners();
            colourPicker.OnApply.AddListener((color) => setValueFunction(color));
        }
        /// <summary>
        /// Each page holds up to ButtonsPerPage caller buttons, with Previous first and then Next
        /// and Close last. For example, 7 buttons at 3 per page gives pages of 3, 3 and 1 buttons.
        /// </summary>
        public static void CreateCyclingDialog(string label, DialogButton[] Buttons, int ButtonsPerPage = 3)
        {
            if (Buttons.Length > 0)
            {
                List<DialogButton[]> Pages = new List<DialogButton[]>();
                // The current page index, shared by every Previous and Next closure; it is clamped
                // to the range 0 to Pages.Count - 1.
                int i = 0;
                List<DialogButton> pageButtons = new List<DialogButton>() { new DialogButton("<size=50%>Previous", true, new UnityEngine.Events.UnityAction(() => { i--; i = i < 0 ? 0 : i; DialogBoxManager.Dialog(label, Pages[i].ToArray()); })) };
                for (int j = 0; j < Buttons.Length; j++)
                {
                    pageButtons.Add(Buttons[j]);
                    // A full page is closed off here and a fresh list is started that already
                    // begins with its own Previous button.
                    if ((j + 1) % ButtonsPerPage == 0)
                    {
                        pageButtons.Add(new DialogButton("<size=50%>Next", true, new UnityEngine.Events.UnityAction(() => { i++; i = i > Pages.Count - 1 ? Pages.Count - 1 : i; DialogBoxManager.Dialog(label, Pages[i].ToArray()); })));
                        pageButtons.Add(new DialogButton("<size=50%>Close", true, new UnityEngine.Events.UnityAction(() => { })));
                        Pages.Add(pageButtons.ToArray());
                        pageButtons = new List<DialogButton> { new DialogButton("<size=50%>Previous", true, new UnityEngine.Events.UnityAction(() => { i--; i = i < 0 ? 0 : i; DialogBoxManager.Dialog(label, Pages[i].ToArray()); })) };
                    }
                }
                // A count of 1 means only the Previous button is present, which happens when the
                // length divides evenly, so no empty trailing page is added.
                if (pageButtons.Count > 1)
                {
                    pageButtons.Add(new DialogButton("<size=50%>Next", true, new UnityEngine.Events.UnityAction(() => { i++; i = i > Pages.Count - 1 ? Pages.Count - 1 : i; DialogBoxManager.Dialog(label, Pages[i].ToArray()); })));
                    pageButtons.Add(new DialogButton("<size=50%>Close", true, new UnityEngine.Events.UnityAction(() => { })));
                    Pages.Add(pageButtons.ToArray());
                }
                DialogBoxManager.Dialog(label, Pages[0]);
            }
            else DialogBoxManager.Dialog(label + "\nNone", new DialogButton("Close", true));
        }
    }
}
