using System;
using System.IO;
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
        var errors = new StringWriter();
        Console.SetError(errors);
        var (script, objects) = Scene.Build(scriptName);

        Scene.Run(script, 1);

        Assert.Contains("Connection refused", errors.ToString());
        foreach (var (_, sceneObject) in objects)
            Assert.Equal(new Vector3(0, 0, 0), sceneObject.transform.position);
    }
}
