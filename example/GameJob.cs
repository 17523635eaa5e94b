/*
 * Resets the host and all preferences, selects each AppGameType in turn and prints the scene names
 * SelectedGameContext reports for it. Then it writes a raw string under the "SelectedGameType"
 * preference key and prints what the context makes of that.
 */
using System;
using UnityEngine;

/// <summary>The `game` job: choosing a game routes to its scenes.</summary>
public static class GameJob
{
    public static int Run(string[] args)
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        foreach (AppGameType type in Enum.GetValues(typeof(AppGameType)))
        {
            SelectedGameContext.Select(type);
            Print();
        }
        PlayerPrefs.SetString("SelectedGameType", "Satranç");
        Console.Write("stored \"Satranç\": ");
        Print();
        return 0;
    }

    private static void Print()
    {
        Console.WriteLine($"{SelectedGameContext.Current,-10} main menu {SelectedGameContext.MainMenuScene,-13} lobby {SelectedGameContext.GroupLobbyScene,-10} my groups {SelectedGameContext.MyGroupsScene}");
    }
}
