using System;
using UnityEngine;

//This holds onto a series of variables for any particle that may need to  be attached onto a EntityController
public class ParticleInfo : MonoBehaviour
{
    public EntityController assignedEntity;
    public TagEnum effect;
    public float duration;
    public Action onFinish;

    public void OnDestroy()
    {
        ParticleEffectsMgr.instance.RemoveParticle(this.gameObject);
    }
}
