/*
 * Writes plain-text decision logs to a Logs folder under Application.dataPath, one file per play
 * and level start. A static counter per play id counts LogLevelStart calls in this run and names
 * the file. LogCardEvent therefore appends to the file of the play's latest start, and refuses to
 * write before any start.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public static class LevelLogger
{
    private static Dictionary<int, int> playLevelCounter = new Dictionary<int, int>();

    public static void LogLevelStart(int playId, int levelId, string levelName, bool overwrite = false)
    {
        if (!playLevelCounter.ContainsKey(playId))
        {
            // The counter, not the level id, numbers the file: the second start for play 3 writes
            // Play_3_Level_2.txt. Counts live only in memory, so each run starts again at 1.
            playLevelCounter[playId] = 1;
        }
        else
        {
            playLevelCounter[playId]++;
        }

        int levelCounter = playLevelCounter[playId];
        string path = GetPath(playId, levelCounter);

        // Without overwrite an existing file is kept, and later card events append to it.
        if (overwrite || !File.Exists(path))
        {
            File.WriteAllText(path, levelName + "\n\n"); 
        }
    }

    public static void LogCardEvent(int playId, int levelId, int cardOrder, string text, string answer, Dictionary<string, int> scores)
    {
        if (!playLevelCounter.ContainsKey(playId))
        {
            UnityEngine.Debug.LogError($"No se ha iniciado un log para Play ID {playId}. Inicia el log con LogLevelStart.");
            return;
        }

        int levelCounter = playLevelCounter[playId];

        using (StreamWriter writer = File.AppendText(GetPath(playId, levelCounter)))
        {
            writer.WriteLine($"Card {cardOrder}:\n{text}\n");

            writer.WriteLine("Answer: " + answer + "\n");

            // An empty dictionary is written as a single Scores: 0 line.
            if (scores.Count == 0)
            {
                writer.WriteLine("Scores: 0\n");
            }
            else
            {
                writer.WriteLine("Scores:");
                foreach (var score in scores)
                {
                    string sign = score.Value > 0 ? "+" : "";
                    writer.WriteLine($"* {sign}{score.Value} {score.Key}");
                }
                writer.WriteLine();
            }
        }
    }

    private static string GetPath(int playId, int levelCounter)
    {
        string logDirectory = UnityEngine.Application.dataPath + "/Logs";
        if (!Directory.Exists(logDirectory))
        {
            Directory.CreateDirectory(logDirectory);
        }

        return Path.Combine(logDirectory, $"Play_{playId}_Level_{levelCounter}.txt");
    }
}
