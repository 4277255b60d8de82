/*
 * When its animator state is entered, moves every celebration passenger listed in the sibling
 * AnimatorHelp, including all descendants, onto the "Cutscene" layer.
 */
using UnityEngine;

public class EnableCelebrationPassengers : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimatorHelp animatorHelp = animator.gameObject.GetComponent<AnimatorHelp>();

        // NameToLayer returns -1 when no layer has that name.
        int cutsceneLayer = LayerMask.NameToLayer("Cutscene");
        
        foreach (var passenger in animatorHelp.CelebrationPassengers)
        {
           SetLayerRecursively(passenger.gameObject,cutsceneLayer);
        }
        
    }
    private void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if (go == null) return;
        // The true argument includes inactive children, and the result also holds go's own
        // Transform, so the root is changed too.
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }
}
