/*
 * Drives a crown celebration sequence through an Animator and a crown scene object. synch fires
 * the "First" trigger, and synchTwo fires "Next" and shows crownScene. Both do nothing until Start
 * has cached the Animator and crownScene is assigned. turnOff plays the fireworks if assigned and
 * hides the scene, while Start prepares each listed celebration passenger.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Valdaro.Visuals;
using ParticleSystem = UnityEngine.ParticleSystem;
using UnityEngine;

public class AnimatorHelp : MonoBehaviour
{
    [UsedImplicitly]
    [SerializeField] 
    private ParticleSystem fireworks;
    private Animator anim;
    public GameObject crownScene;
    
    [UsedImplicitly]
    [SerializeField]
    private List<CelebrationPassenger> _celebrators;
    /// <summary>
    /// Read-only access to the serialized passenger list, used by EnableCelebrationPassengers to
    /// move these passengers onto the cutscene layer.
    /// </summary>
    public List<CelebrationPassenger> CelebrationPassengers => _celebrators;

    void Start()
    {
        anim = GetComponent<Animator>();
        foreach (var passenger in _celebrators)
        {
            // Each passenger is set up with a null argument; what that configures is decided
            // inside CelebrationPassenger.
            passenger.SetupForCrownScene(null);
        }
    }

    public void synch()
    {
        if (anim != null && crownScene != null)
        {
            anim.SetTrigger("First");
        }
    }

    public void synchTwo()
    {
        if (anim != null && crownScene != null)
        {
            anim.SetTrigger("Next");
            crownScene.SetActive(true);
        }
    }

    public void turnOff()
    {
        fireworks?.Play();
        if (crownScene != null)
        {
            crownScene.SetActive(false);
        }
    }
}
