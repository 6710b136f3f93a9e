/*
 * Shows one leaderboard row: a rank plus the nickname cut to 15 characters, and the length after a
 * leading space, with id, name and length readable from outside.
 */
using System;
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardItem : MonoBehaviour
{
    [SerializeField] private Text nameText;
    [SerializeField] private Text lengthText;

    public string id { get; private set; }
    public String name { get; private set; }
    public int length { get; private set; }

    /// <summary>
    /// Stores the id even when no name text is bound. Unlike Setup, it neither stores the name nor
    /// adds a rank, and it adds a leading space only to cut names.
    /// </summary>
    public void SetName(string name, string id)
    {
        this.id = id;

        if (nameText == null)
            return;

        if (name.Length > 15)
            nameText.text = " " + name.Substring(0, 15);
        else
            nameText.text = name;
    }

    public void Setlength(int length)
    {
        lengthText.text = " " + length.ToString();
    }

    public void Setup(SnakeInfo info)
    {
        name = info.nick;
        id = info.Id;
        length = info.length;

        if (name.Length > 15)
            nameText.text = info.runk + "  " + name.Substring(0, 15);
        else
            nameText.text = info.runk + "  " + name;
        lengthText.text = " " + info.length.ToString();
    }

    /// <summary>
    /// With runk 3 and a 20-character name, the label reads "3  " followed by the first 15
    /// characters.
    /// </summary>
    public void Setup(int runk, string name, string id, int length)
    {
        this.name = name;
        this.id = id;
        this.length = length;

        if (name.Length > 15)
            nameText.text = runk + "  " + name.Substring(0, 15);
        else
            nameText.text = runk + "  " + name;
        lengthText.text = " " + length.ToString();
    }
}
