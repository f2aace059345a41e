using UnityEngine;
using static GameEvents.MigrationScenarioData;
using static GameEvents.TerraformingScenarioData;

namespace GameEvents
{
    public class EventsData
    {
        //First turn that can trigger event
        public int startingTurn = 1;
    }
}
