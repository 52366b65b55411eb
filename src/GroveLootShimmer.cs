/*
 * Adds a faint vertical glint beneath a loot object and bobs it up and down. Initialize records
 * the start position and builds the glint, and Update moves relative to that position, so
 * Initialize must run first.
 */
using UnityEngine;
namespace EmberGrove
{
    public sealed class GroveLootShimmer:MonoBehaviour
    {
        LineRenderer line;Vector3 origin;float phase;
        /// <summary>
        /// Using the x position as phase keeps neighbouring items bobbing out of step.
        /// </summary>
        public void Initialize(Color color){origin=transform.position;phase=origin.x;var go=new GameObject("Loot glint",typeof(LineRenderer));go.transform.SetParent(transform,false);line=go.GetComponent<LineRenderer>();line.useWorldSpace=false;line.material=new Material(Shader.Find("Sprites/Default"));line.positionCount=2;line.SetPosition(0,Vector3.zero);line.SetPosition(1,Vector3.up*1.8f);line.startWidth=.18f;line.endWidth=.025f;color.a=.28f;line.startColor=color;line.endColor=Color.clear;line.sortingOrder=149;}
        void Update(){transform.position=origin+Vector3.up*(.035f+Mathf.Sin(Time.time*2.2f+phase)*.035f);}
        /// <summary>
        /// The material was created in Initialize, so it is destroyed here.
        /// </summary>
        void OnDestroy(){if(line!=null)Object.Destroy(line.sharedMaterial);}
    }
}
