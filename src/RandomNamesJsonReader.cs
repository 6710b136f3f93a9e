using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Draws count different AI names at random from the JSON list in Resources/AINames. When the list
/// is shorter than count, the remaining entries stay null.
/// </summary>
public class RandomNamesJsonReader
{
    private const string NamesPath = "AINames";

    public string[] Names { get; private set; }

    public RandomNamesJsonReader(int count)
    {
        List<string> names = JsonConvert.DeserializeObject<List<string>>(Resources.Load<TextAsset>(NamesPath).text);
        Names = new string[count];

        for (int i = 0; i < count && names.Count > 0; i++)
        {
            int index = Random.Range(0, names.Count);
            Names[i] = names[index];
            names.RemoveAt(index);
        }
    }
}
