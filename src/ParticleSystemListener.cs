using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// エフェクト
/// </summary>
public class ParticleSystemListener : MonoBehaviour {

    public List<ParticleSystem> effectList;             // エフェクトリスト
    public UnityEngine.Events.UnityAction onPlayEnd;    // エフェクト終了時アクション

    public float animeTime;             // エフェクト表示時間
    private float animeDeltaTime;       // エフェクト再生時間

    private bool isPlaying = false;


    void Update () {
	    
        if (isPlaying) {
            this.animeDeltaTime += Time.deltaTime;

            // The effect runs for animeTime seconds of accumulated frame time, then every particle
            // system in the list is stopped.
            if (animeTime < this.animeDeltaTime) {
                isPlaying = false;
                animeDeltaTime = 0;

                foreach (ParticleSystem effect in this.effectList) {
                    effect.Stop();
                }

                if (onPlayEnd != null) {
                    // The end callback is cleared before it runs, so it fires once per Play; one
                    // that it sets again (to chain a follow-up effect) is kept.
                    UnityEngine.Events.UnityAction endAction = onPlayEnd;
                    onPlayEnd = null;
                    endAction();
                }
            }
        }
    }

    /// <summary>
    /// Play restarts accumulation from where it stands; the timer is only reset to zero when a run
    /// ends.
    /// </summary>
    public void Play() {

        foreach (ParticleSystem effect in this.effectList) {
            effect.Play();
        }

        isPlaying = true;
    }
}
