/*
 * Tints an ore sprite by family through an optional shader material, pulses its brightness until
 * Deplete greys it, and destroys the material it made.
 */
using UnityEngine;
namespace EmberGrove{public sealed class GroveOreVein:MonoBehaviour{Material material;SpriteRenderer ore;bool depleted;Color tint;public void Initialize(SpriteRenderer renderer,int family){ore=renderer;tint=family==3?new Color(.75f,.34f,1f):(family==2?new Color(1,.67f,.18f):new Color(.28f,.85f,1f));var shader=Resources.Load<Shader>("Shaders/OreVein");if(shader!=null){material=new Material(shader);ore.material=material;material.SetColor("_OreColor",tint);}}
 public void Deplete(){depleted=true;if(material!=null)material.SetFloat("_Spent",1);ore.color=new Color(.55f,.57f,.59f);}
 /// <summary>
 /// Brightness swings 0.84..1.0, offset by x so neighbouring veins pulse out of step.
 /// </summary>
 void Update(){if(!depleted&&ore!=null){float pulse=.92f+Mathf.Sin(Time.time*2+transform.position.x)*.08f;ore.color=new Color(pulse,pulse,pulse);}}
 void OnDestroy(){if(material!=null)Destroy(material);} }}
