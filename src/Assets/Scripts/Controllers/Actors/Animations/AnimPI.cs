using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animation container used by <see cref="TransitAnimPI"/> and all sub-classes.
/// </summary>
public abstract class AnimPI : MonoBehaviour, ILevelPoolItem
{
    public abstract string PoolId { get; }

    /// <summary>
    /// Contained used to store animation parameters and queue them when required.
    /// </summary>
    protected struct Data
    {
        /// <summary>
        /// True if animation is supposed to be awaited.
        /// </summary>
        public bool doCoroutine;
        /// <summary>
        /// Delay to wait before playing this animation.
        /// </summary>
        public float delay;
        /// <summary>
        /// Callback method invoked when anim is being played.
        /// </summary>
        public Action anim;

        public Data(bool doCoroutine, float delay, Action anim)
        {
            this.doCoroutine = doCoroutine;
            this.delay = delay;
            this.anim = anim;
        }
    }

    private Coroutine playCor;
    protected Coroutine animCor;
    private Queue<Data> anims = new Queue<Data>();
    protected bool animating;

    /// <summary>
    /// Stops all animations and returns this item to its pool.
    /// </summary>
    public virtual void Kill()
    {
        StopPlay();
        Pool.Set(PoolId, gameObject);
    }
    public void OnDeactivateLPC()
    {
        StopPlay();
    }
    /// <summary>
    /// Checks if there are any playing animations.
    /// </summary>
    public bool IsAnimating()
    {
        return animating;
    }
    /// <summary>
    /// Queues animation for playback and starts queueing coroutine if it's not already playing.
    /// </summary>
    /// <param name="data">Information about animation.</param>
    protected void PlayAnim(Data data, bool addToQueue)
    {
        if (!addToQueue) StopPlay();
        anims.Enqueue((data));
        if (playCor == null) playCor = GameManager.Instance.CoroutineStart(PlayCor());
    }

    #region Playback

    /// <summary>
    /// Immediately stops any playing animation and clears queue.
    /// </summary>
    public void StopPlay()
    {
        anims.Clear();
        GameManager.Instance.CoroutineStop(playCor);
        playCor = null;
        GameManager.Instance.CoroutineStop(animCor);
        animCor = null;
    }

    /// <summary>
    /// Queueing coroutine. Animations are played until <see cref="anims"/> queue is empty.
    /// </summary>
    /// <returns></returns>
    IEnumerator PlayCor()
    {
        yield return null;
        animating = false;
        while (anims.Count > 0)
        {
            Data data = anims.Dequeue();
            if (data.delay > 0) yield return new WaitForSeconds(data.delay);
            if (data.anim != null)
            {
                animating = data.doCoroutine;
                data.anim();
                if (animating) yield return new WaitWhile(IsAnimating);
            }
        }
        playCor = null;
    }

    #endregion

    #region Anim Methods

    /// <summary>
    /// Universal delay anim that can be used with <see cref="PlayAnim(Data, bool)"/>.
    /// </summary>
    public void Anim_Delay(float delay, bool addToQueue = true)
    {
        PlayAnim((new Data(false, delay, null)), addToQueue);
    }
    /// <summary>
    /// Universal action invocation anim that can be used with <see cref="PlayAnim(Data, bool)"/>.
    /// </summary>
    public void Anim_Action(Action action, float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(false, delay, action), addToQueue);
    }
    /// <summary>
    /// Universal <see cref="Kill"/> call anim that can be used with <see cref="PlayAnim(Data, bool)"/>.
    /// </summary>
    public void Anim_Kill(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(false, delay, Kill), addToQueue);
    }

    #endregion
}
