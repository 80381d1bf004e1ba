/*
 * Previews an InputPrompt in the editor, rebuilding its sprite sets each frame so array edits show
 * and redrawing with the stored controller type.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InputPromptEditor : MonoBehaviour
{
    public InputPrompt script;

    void Awake()
    {
        if (script)
        {
            script.Initialize();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (script)
        {
            script.Initialize();
            script.UpdateImg();
        }
    }
}
