// The host's part: plays the engine around the game's start object, and the player's finger.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// It serves as both a frame count and a pace. A command's effect is given 30 frames, and each
    /// frame sleeps 1000 / 30 = 33 ms (integer division), so the 30 frames take about one second.
    /// </summary>
    private const int FramesPerSecond = 30;

    public static void Main()
    {
        // A server is started only when GAME_SERVER_URL is empty or unset; StartServer then sets
        // it. With a URL already given, server stays null and nothing is killed at the end.
        Process server = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")) ? StartServer() : null;
        try
        {
            // Adding CIGGameStart builds the whole scene in its Awake; a second of frames follows
            // so that Starts and first updates run before any command.
            new GameObject("Game").AddComponent<CIGGameStart>();
            RunFrames(FramesPerSecond);
            Console.WriteLine("Ready: tap <object path> <message>, type <object path> <text>, open <popup>, screen, frames N, quit");
            string line;
            // Ends on end of input, when ReadLine returns null, or on quit.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A count of 3 keeps the rest of the line as one word, so "type A/B hello world"
                // gives type, A/B and "hello world".
                Play(line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
            }
            EngineLoop.Pause(true);
            EngineLoop.Quit();
        }
        finally
        {
            if (server != null)
            {
                // Waiting for exit keeps the server process from outliving Main.
                server.Kill();
                server.WaitForExit();
            }
        }
    }

    private static void Play(string[] words)
    {
        if (words.Length == 0)
        {
            return;
        }
        // GameObject.Find only sees active objects. For open and frames the second word is no
        // path, and those cases ignore target.
        GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        switch (words[0])
        {
            case "tap" when target != null && words.Length == 3:
                // SendMessage calls the named method on every component of the target, for example
                // OnClick on a balloon; a second of frames follows.
                target.SendMessage(words[2]);
                RunFrames(FramesPerSecond);
                break;
            case "type" when target != null && target.GetComponent<UIInput>() != null:
                // With no text after the path the input is cleared; one frame runs after the
                // change.
                target.GetComponent<UIInput>().value = words.Length == 3 ? words[2] : "";
                RunFrames(1);
                break;
            case "open" when words.Length == 2:
                Open(words[1]);
                break;
            // A word that is not a number falls through to the default case.
            case "frames" when words.Length == 2 && int.TryParse(words[1], out int count):
                RunFrames(count);
                break;
            case "screen":
                PrintScreen();
                break;
            default:
                // Unknown commands and failed conditions end here; a second word that names no
                // active object is reported as such.
                Console.WriteLine(target == null && words.Length > 1 ? "No active object " + words[1] : "?");
                break;
        }
    }

    /// <summary>The popup child of the PopupManager with that name is requested, as a HUD button would.</summary>
    private static void Open(string name)
    {
        // Transform.Find searches direct children and finds inactive ones, which matters because
        // popups wait inactive under the manager.
        Transform popup = PopupManager.Instance.transform.Find(name);
        State state = popup == null ? null : popup.GetComponent<State>();
        if (state == null)
        {
            Console.WriteLine("No popup " + name);
            return;
        }
        // RequestFirstPopup is generic over the state type, which is known here only at run time,
        // so reflection closes it over the found state's type and passes null as its only
        // argument.
        typeof(PopupManager).GetMethod("RequestFirstPopup").MakeGenericMethod(state.GetType()).Invoke(PopupManager.Instance, new object[] { null });
        RunFrames(FramesPerSecond);
    }

    /// <summary>Frames at their real pace, so that the clock, the server's answers and the game keep step.</summary>
    private static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(1000 / FramesPerSecond);
        }
    }

    /// <summary>The open popups, the building menu and the buildings' overlays with their labels and images, the plings and the vehicles' balloons.</summary>
    private static void PrintScreen()
    {
        PopupManager manager = PopupManager.InstanceIfAvailable;
        // Only the manager's direct children that are active count as open popups.
        Transform[] open = manager == null ? new Transform[0] : manager.transform.Cast<Transform>().Where(popup => popup.gameObject.activeSelf).ToArray();
        ContextMenuClickManager menus = ContextMenuClickManager.InstanceIfAvailable;
        if (menus != null && menus.ContextMenuUIElement.gameObject.activeSelf)
        {
            open = open.Append(menus.ContextMenuUIElement.transform).ToArray();
        }
        if (OverlayUIManager.IsAvailable)
        {
            // Only active overlays are collected, and OverlayContextMenu is left out because the
            // menu was already added above when shown.
            open = open.Concat(OverlayUIManager.Instance.UI3DObject.GetComponentsInChildren<OverlayUI>().Where(o => !(o is OverlayContextMenu)).Select(o => o.transform)).ToArray();
        }
        Console.WriteLine(open.Length == 0 ? "No popup or menu is open." : "");
        foreach (Transform shown in open)
        {
            // The menu is tested before OverlayUI, since OverlayContextMenu is itself an
            // OverlayUI.
            Console.WriteLine((shown.GetComponent<OverlayContextMenu>() != null ? "Menu " : shown.GetComponent<OverlayUI>() != null ? "Overlay " : "Popup ") + Path(shown));
            foreach (UIWidget widget in shown.GetComponentsInChildren<UIWidget>().Where(w => w.enabled))
            {
                // Labels print their text and textures with an image print their size, such as
                // "image 64x64"; other widgets give an empty string and are skipped.
                string text = widget is UILabel label ? label.text : widget is UITexture image && image.mainTexture != null ? "image " + image.mainTexture.width + "x" + image.mainTexture.height : "";
                if (text.Length > 0)
                {
                    Console.WriteLine("  " + Path(widget.transform) + ": " + text);
                }
            }
            OverlayContextMenu menu = shown.GetComponent<OverlayContextMenu>();
            foreach (GameObject button in menu == null ? new GameObject[0] : menu.buttons.Where(b => b.activeSelf))
            {
                // Each active menu button is listed with the names of its child icons.
                Console.WriteLine("  " + Path(button.transform) + ": " + string.Join(", ", button.transform.Cast<Transform>().Select(icon => icon.name)));
            }
        }
        foreach (Pling pling in IconManager.IsAvailable ? IconManager.Instance.GetComponentsInChildren<Pling>() : new Pling[0])
        {
            Console.WriteLine("Pling " + pling.Sprite.spriteName + " " + pling.Value.text);
        }
        foreach (LanvoRix.Clickable balloon in UnityEngine.Object.FindObjectsOfType<PCIS.Vehicle>().SelectMany(vehicle => vehicle.GetComponentsInChildren<LanvoRix.Clickable>()))
        {
            Console.WriteLine("Balloon " + Path(balloon.transform) + " (tap it with OnClick)");
        }
    }

    private static string Path(Transform transform)
    {
        // Builds the path from the root down, such as UI3D/ContextMenu/MenuContainer/Button0, in
        // the form tap and type accept.
        return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
    }

    /// <summary>The server stand-in, built beside this program, on a free loopback port.</summary>
    private static Process StartServer()
    {
        // Port 0 makes the system pick a free port; the listener is stopped right after so the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The trailing separator is trimmed so that Name is the last folder. That folder and its
        // parent name the configuration and framework folders, under which Server.dll is sought.
        var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar));
        DirectoryInfo root = bin;
        // Walks up from this program's folder until it finds one that holds stubs/Server.
        while (!Directory.Exists(System.IO.Path.Combine(root.FullName, "stubs", "Server")))
        {
            root = root.Parent;
        }
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        start.ArgumentList.Add(System.IO.Path.Combine(root.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll"));
        start.ArgumentList.Add("--urls");
        start.ArgumentList.Add(url);
        Process server = Process.Start(start);
        string ready;
        // Blocks until the server prints its readiness line or its output ends.
        while ((ready = server.StandardOutput.ReadLine()) != null && !ready.StartsWith("Cloud server stand-in listening"))
        {
        }
        Console.WriteLine(ready);
        // The rest of the output keeps being read, so a full pipe cannot stall the server.
        server.StandardOutput.ReadToEndAsync();
        // Set for the game code started afterwards, which reads the server address from this
        // variable.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        return server;
    }
}
