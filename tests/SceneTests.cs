using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The scripts' server port is fixed, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    [Theory]
    [InlineData("RobotManager")]
    [InlineData("BoxManager")]
    public void WithNoServerARoundLogsTheErrorAndMovesNothing(string scriptName)
    {
        // Error output is captured so the logged connection failure can be checked.
        var errors = new StringWriter();
        Console.SetError(errors);
        var (script, objects) = Scene.Build(scriptName);

        Scene.Run(script, 1);

        Assert.Contains("Connection refused", errors.ToString());
        // New objects start at the origin, so any position other than zero means a record was
        // applied.
        foreach (var (_, sceneObject) in objects)
            Assert.Equal(new Vector3(0, 0, 0), sceneObject.transform.position);
    }

    [Fact]
    public void RobotManagerShowsFiveRobotsAndFifteenBoxesARound()
    {
        RunThreeRounds("RobotManager", Records(15, 45), 0.8f, 0.6f, (name, sceneObject, round) =>
        {
            if (name.StartsWith("robot"))
            {
                // For example, robot3 in the second round (round 1) expects id 1 * 5 + 3 - 1 = 7,
                // at x 7.5 and z 14.
                var id = round * 5 + int.Parse(name["robot".Length..]) - 1;
                AssertAt(sceneObject, id, Scene.Height - 1);
                Assert.Equal(Flag(id) == "False" ? new Color(0, 0, 0) : new Color(50, 50, 0), ColourOf(sceneObject));
            }
            else
                AssertAt(sceneObject, (round + 1) * 15 + int.Parse(name["box".Length..]) - 1, Scene.Height - 2);
        });
    }

    [Fact]
    public void BoxManagerShowsFifteenRobotRecordsARound()
    {
        RunThreeRounds("BoxManager", Records(40, 0), 1f, 0.8f, (name, sceneObject, round) =>
        {
            // With 40 robot records, a third round would need ids 30 to 44, past the end at 39.
            var id = round * 15 + int.Parse(name["box".Length..]) - 1;
            AssertAt(sceneObject, id, Scene.Height);
            Assert.Equal(Flag(id) == "False" ? new Color(100, 50, 0) : new Color(100, 50, 100), ColourOf(sceneObject));
        });
    }

    // Serves the records, runs the script's scene for the first round and checks every scene
    // object, then for the second round and checks them again. The records run out part way
    // through the third round, so it moves nothing. All this on a machine whose decimal separator
    // is a comma, while the server sends dots.
    static void RunThreeRounds(string scriptName, JsonNode records, float firstRound, float secondRound, Action<string, GameObject, int> check)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Disposing the listener frees the fixed port for the next test.
            using var server = SimServer.Start(records);
            var (script, objects) = Scene.Build(scriptName);
            Scene.Run(script, firstRound);
            foreach (var (name, sceneObject) in objects)
                check(name, sceneObject, 0);
            Scene.Run(script, secondRound);
            foreach (var (name, sceneObject) in objects)
                check(name, sceneObject, 1);
            Scene.Run(script, secondRound);
            foreach (var (name, sceneObject) in objects)
                check(name, sceneObject, 1);
        }
        finally
        {
            // Restored even when a check fails, so later tests see the machine's own culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    static JsonNode Records(int robots, int boxes) => new JsonObject
    {
        ["robots"] = new JsonArray(Enumerable.Range(0, robots).Select(Record).ToArray()),
        ["boxes"] = new JsonArray(Enumerable.Range(0, boxes).Select(Record).ToArray()),
    };

    /// <summary>
    /// x_cor is sent as text with a dot, such as "3.5", so AssertAt's id + 0.5 only holds if the
    /// script parses it independently of the comma culture.
    /// </summary>
    static JsonNode Record(int id) => new JsonObject
    {
        ["x_cor"] = id + ".5",
        ["y_cor"] = (2 * id).ToString(),
        ["cargo"] = Flag(id),
        ["binded"] = Flag(id),
    };

    /// <summary>
    /// Even ids give "False" and odd ids "True", for both cargo and binded.
    /// </summary>
    static string Flag(int id) => id % 2 == 0 ? "False" : "True";

    static void AssertAt(GameObject sceneObject, int id, float height) =>
        Assert.Equal(new Vector3(id + 0.5f, height, 2 * id), sceneObject.transform.position);

    static Color ColourOf(GameObject sceneObject) => sceneObject.GetComponent<Renderer>().material.color;
}
