using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The background save: GameManager.SaveGame(false) queues the save methods and hands over copies
/// of the productions and building data; Start runs the queue in order on a worker thread.
/// </summary>
public class Task
{
    public List<Action> MethodsToCall = new List<Action>();

    public List<BasicProduction> ActiveProductions = new List<BasicProduction>();
    public List<BasicProduction> FinishedProductions = new List<BasicProduction>();

    public Dictionary<int, BuildingData> BuildingData;

    /// <summary>
    /// The save file's full path, which the save module reads off the main thread.
    /// </summary>
    public string PersistentDataPath;

    private Thread thread;
    private volatile bool aborted;

    public void Start()
    {
        thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Stops before the next queued method and waits for the running one to end, so a save on the
    /// main thread does not write the file at the same time.
    /// </summary>
    public void Abort()
    {
        aborted = true;
        if (thread != null && thread != Thread.CurrentThread)
        {
            thread.Join();
        }
    }

    private void Run()
    {
        try
        {
            foreach (Action method in MethodsToCall)
            {
                if (aborted)
                {
                    break;
                }
                method();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        finally
        {
            GameManager.ThreadSaving = false;
        }
    }

    /// <summary>
    /// Saves the copied productions as ProductionManager.SaveProductions does: the active ones
    /// first, the finished ones numbered on after them.
    /// </summary>
    public void SaveProductions()
    {
        Dictionary<int, BasicProduction> productions = new Dictionary<int, BasicProduction>();
        for (int i = 0; i < ActiveProductions.Count; i++)
        {
            productions.Add(i, ActiveProductions[i]);
        }
        for (int i = 0; i < FinishedProductions.Count; i++)
        {
            productions.Add(ActiveProductions.Count + i, FinishedProductions[i]);
        }
        SaveManager.Module.Set("productions", JsonConvert.SerializeObject(productions));
    }

    /// <summary>
    /// Saves the copied building data as BuildingManager.SerializeBuildingSave does.
    /// </summary>
    public void SerializeBuildingSave(Dictionary<int, BuildingData> data)
    {
        SaveManager.Module.Set("buildings", JsonConvert.SerializeObject(data));
    }
}
