// The start: a console program standing in for the Unity player. It loads Scene.json, then reads
// typed commands and runs the frames they ask for.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Project.Source.Slideshow;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using TMPro;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// The usage text, printed at start and again for any unknown or malformed command.
    /// </summary>
    const string Help = "commands: click left|right X Z, wait SECONDS, look, quit";

    public static void Main()
    {
        Simulation.Start(Path.Combine(AppContext.BaseDirectory, "Scene.json"));
        Simulation.Step();
        Console.WriteLine(Help);
        string line;
        // The loop also ends when input runs out, since ReadLine then returns null, which acts
        // like quit.
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so repeated spaces still give clean words and a blank
            // line gives none and is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            switch (words[0])
            {
                // Matches only with exactly four words, a button of left or right, and two numbers
                // that parse; anything else falls to default. Left maps to button 0 and right to
                // 1, the same numbers PointClickInput reads. For example, "click right 3 -2"
                // presses button 1 over the ground point (3, 0, -2).
                case "click" when words.Length == 4 && (words[1] == "left" || words[1] == "right")
                                  && TryNumber(words[2], out float x) && TryNumber(words[3], out float z):
                    Click(words[1] == "left" ? 0 : 1, new Vector3(x, 0f, z));
                    break;
                // For example, "wait 2.5" passes 2.5 seconds to Simulation.Run; a missing or
                // unparsable number falls to default.
                case "wait" when words.Length == 2 && TryNumber(words[1], out float seconds):
                    Simulation.Run(seconds);
                    break;
                case "look":
                    Look();
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }

    /// <summary>
    /// Invariant culture makes "2.5" parse the same on every locale, and the Float style accepts a
    /// sign, a decimal point and an exponent.
    /// </summary>
    static bool TryNumber(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>Presses the button over the screen point where the ground point is seen, for one frame.</summary>
    static void Click(int button, Vector3 groundPoint)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            Console.WriteLine("no camera");
            return;
        }
        // The ground point is projected to the screen so that PointClickInput's ray from this
        // mouse position passes back through it.
        Simulation.SetMousePosition(camera.WorldToScreenPoint(groundPoint));
        Simulation.PressMouseButton(button);
        Simulation.Step();
    }

    static void Look()
    {
        Console.WriteLine($"time {Time.time:0.0}s");
        // The overlay is reported only while it shows, that is during a fade or full black.
        if (ScreenFadeTransition.Service.Alpha > 0f)
            Console.WriteLine($"screen: black overlay {ScreenFadeTransition.Service.Alpha:0.00}");
        if (SlideshowPresenter.Current != null)
        {
            foreach (UnityEngine.UI.Image slide in SlideshowPresenter.Current.GetComponentsInChildren<UnityEngine.UI.Image>())
                Console.WriteLine($"intro: {slide.name}");
        }
        // Only text that can be seen is listed: active and enabled, not fully transparent and not
        // empty. Each line is labeled with its topmost object's name, without "(Clone)".
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
                     .Where(t => t.isActiveAndEnabled && t.alpha > 0f && t.text.Length > 0))
            Console.WriteLine($"text [{Root(text.transform).name.Replace("(Clone)", "")}]: {text.text}");

        foreach (GolemBehaviour golem in UnityEngine.Object.FindObjectsByType<GolemBehaviour>(FindObjectsSortMode.None))
        {
            string selected = golem.GetComponent<Project.Source.PointClick.SelectableUnit>()?.IsSelected == true ? ", selected" : string.Empty;
            // Defending wins over movement, and any nonzero agent velocity counts as walking.
            string state = golem.IsDefending ? "defending" : golem.GetComponent<UnityEngine.AI.NavMeshAgent>().velocity.sqrMagnitude > 0f ? "walking" : "standing";
            Console.WriteLine($"golem {golem.transform.position} {state}, followers {golem.Followers.Count}{selected}, {Health(golem)}");
        }
        foreach (VillagerBehaviour villager in UnityEngine.Object.FindObjectsByType<VillagerBehaviour>(FindObjectsSortMode.None))
            Console.WriteLine($"villager {villager.transform.position} {villager.CurrentState}, {Health(villager)}");
        foreach (Enemy enemy in Enemy.All)
            Console.WriteLine($"monster {enemy.name.Replace("(Clone)", "")} {enemy.transform.position}, {Health(enemy)}");

        WaveSystem waves = WaveSystem.Current;
        if (waves != null)
            Console.WriteLine($"waves: {waves.Phase}, wave {waves.CurrentWave}/{waves.TotalWaves}, enemies {waves.EnemiesRemaining}");
        // Outcome starts as Playing, so this prints only once GameDirector has decided a win or
        // loss.
        if (GameDirector.Current != null && GameDirector.Current.Outcome != GameOutcome.Playing)
            Console.WriteLine($"outcome: {GameDirector.Current.Outcome}");
    }

    /// <summary>
    /// Climbs the parents recursively to the topmost transform.
    /// </summary>
    static Transform Root(Transform t) => t.parent == null ? t : Root(t.parent);

    static string Health(Component unit)
    {
        HealthComponent health = unit.GetComponent<HealthComponent>();
        // The "0" format rounds to whole numbers, so 37.6 of 100 shows as "health 38/100".
        return health == null ? "no health" : $"health {health.CurrentHealth:0}/{health.MaxHealth:0}";
    }
}
