/*
 * Bundles two game objects with a material, an animator, a particle system and its modules, and a
 * text mesh.
 */
using UnityEngine;

public struct Block
{
    public GameObject obj;
    public GameObject sq;
    public Material ma;
    public PlatformJoker pj;
    public Animator anim;
    public ParticleSystem ps;
    public ParticleSystem.EmissionModule psEmi;
    public ParticleSystem.MainModule psMain;
    public ParticleSystem.SizeOverLifetimeModule psSize;
    public TextMesh text;
}
