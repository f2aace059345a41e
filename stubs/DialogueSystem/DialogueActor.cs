// Stand-in for the Dialogue System's DialogueActor: names the database actor a GameObject stands for.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueActor : MonoBehaviour
    {
        public string actor;

        public string GetActorName() => string.IsNullOrEmpty(actor) ? name : actor;
    }
}
