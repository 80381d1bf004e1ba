/*
 * Holds static events for level setup, data spawn, round start and client connection. Each static
 * method raises one of them, and components such as the camera add and remove handlers.
 */
using UnityEngine;

public class EventManager : MonoBehaviour {
    //event
    public delegate void LevelInitialized();
    public static event LevelInitialized OnLevelInitialized;
    public delegate void DataSpawnAction();
    public static event LevelInitialized OnDataSpawned;
    public delegate void RoundStarted();
    public static event RoundStarted OnRoundStarted;
    public delegate void ClientsConnected();
    public static event ClientsConnected OnClientsConnected;

    public static void InitializeLevel(){
        // Raising an event with no subscribers would throw, so each method checks for null first.
        if (OnLevelInitialized != null)
            OnLevelInitialized();
    }
    public static void DataSpawned() {
        if (OnDataSpawned != null)
            OnDataSpawned();
    }

    public static void StartRound() {
        if(OnRoundStarted != null)
            OnRoundStarted();
    }

    public static void ClientsHaveConnected() {
        if (OnClientsConnected != null)
            OnClientsConnected();
    }
}
