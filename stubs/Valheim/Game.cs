// Stand-in for Valheim's Game, Localization, MessageHud, Incinerator, Switch and Smelter: the game start, translations and plain piece behaviours.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class Localization
{
    public static Localization instance;

    // replaces each $token with its English word from the vanilla content; unknown tokens stay
    public string Localize(string text) => text == null ? null : Regex.Replace(text, @"\$\w+",
        m => VanillaContent.Words.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Incinerator : MonoBehaviour { }

public class Switch : MonoBehaviour { }

public class Smelter : MonoBehaviour { }
