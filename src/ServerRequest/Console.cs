using TMPro;
using UnityEngine;

namespace ServerRequest
{
    /// <summary>
    /// The in-game console: every message becomes a new line of its text.
    /// </summary>
    public class Console : MonoBehaviour
    {
        public TMP_Text Console_Text;

        public void LogMessage(string message)
        {
            Console_Text.text += message + "\n";
        }
    }
}
