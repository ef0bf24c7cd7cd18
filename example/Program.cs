// The start: does the engine's part for one script, as its scene and frame loop would.
// Usage: dotnet run --project example -- RobotManager|BoxManager <seconds of frame time>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

var (script, objects) = Scene.Build(args[0]);
Scene.Run(script, float.Parse(args[1], CultureInfo.InvariantCulture));
foreach (var (name, sceneObject) in objects)
{
    var position = sceneObject.transform.position;
    var color = sceneObject.GetComponent<Renderer>().material.color;
    Console.WriteLine($"{name} {position.x} {position.y} {position.z} {color.r} {color.g} {color.b}");
}

public static class Scene
{
    public const float Height = 2, FrameLength = 0.02f;

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Creates the script's object at Height, one GameObject for each [SerializeField] GameObject
    // field, named as the field, and calls the script's Start.
    public static (MonoBehaviour script, List<(string name, GameObject sceneObject)> objects) Build(string scriptName)
    {
        var type = typeof(RobotManager).Assembly.GetType(scriptName, true);
        var script = (MonoBehaviour)Activator.CreateInstance(type);
        script.transform.position = new Vector3(0, Height, 0);
        var objects = new List<(string, GameObject)>();
        foreach (var field in type.GetFields(Fields).Where(f => f.FieldType == typeof(GameObject) && f.IsDefined(typeof(SerializeField))))
        {
            var sceneObject = new GameObject();
            field.SetValue(script, sceneObject);
            objects.Add((field.Name, sceneObject));
        }
        type.GetMethod("Start", Fields).Invoke(script, null);
        return (script, objects);
    }

    // Runs that many seconds of frames of FrameLength each.
    public static void Run(MonoBehaviour script, float seconds)
    {
        for (var frame = 0; frame < Math.Round(seconds / FrameLength); frame++)
            script.RunFrame(FrameLength);
    }
}
