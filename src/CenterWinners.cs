/*
 * Shifts right 3.77 units for each player below four.
 */
using UnityEngine;

public class CenterWinners : MonoBehaviour
{
    private void Awake()
    {
        transform.position = new Vector3(((4 - GameManager.instance.numPlayers) * 3.77f), transform.position.y, 0f);
    }
}
