/*
 * Plain data records for match results: a Drinker holds a player index, team, alive flag and a
 * list of DrinkEvents, each pairing a DrinkEventType with an int player index. The constructor
 * keeps the caller's list itself, so later edits to that list show here.
 */
using System.Collections.Generic;

public class Drinker 
{
    public int player;
    public bool alive;
    public int team;
    public List<DrinkEvent> drinkEvents;

    public Drinker(int player, bool alive, List<DrinkEvent> drinkEvents, int team)
    {
        this.drinkEvents = drinkEvents;
        this.player = player;
        this.alive = alive;
        this.team = team;
    }
}

public class DrinkEvent
{
    public DrinkEventType drinkEventType;

    public enum DrinkEventType
    {
        Squanch,
        Suicide,
        Physics,
        Fell,
        Cork,
        Zapped
    }

    public int killedByPlayer;

    public DrinkEvent(DrinkEventType type, int killedByPlayer)
    {
        drinkEventType = type;
        this.killedByPlayer = killedByPlayer;
    }
}
