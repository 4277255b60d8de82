/*
 * Sets the animator's "Refusing" bool to true on entering the state; the empty exit handler leaves
 * it true until other code clears it.
 */
using UnityEngine;

public class RejectionAnimation : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("Refusing",true);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }
}
