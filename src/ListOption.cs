/*
 * Menu option that steps through a fixed list of strings once per activation, wrapping from the
 * last entry back to the first, and shows the current string in its text.
 */
using TMPro;

public class ListOption : MenuOption
{
    public string[] options;

    private int selection;

    public TextMeshProUGUI text;

    private void Start()
    {
        if (options.Length > 0)
        {
            text.text = options[selection];
        }
    }

    public override void Activate()
    {
        if (options.Length > 0)
        {
            // For example, with three options the selection goes 0, 1, 2 and then wraps to 0.
            selection++;
            if (selection >= options.Length)
            {
                selection = 0;
            }
            text.text = options[selection];
        }
    }
}
