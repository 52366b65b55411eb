/*
 * Replaces a sprite with a grid mesh that samples the same texture region and bends its vertices
 * every frame to show walking, striking, guarding and flinching. Initialize must run first;
 * LateUpdate then reads parent speed, advances the walk phase and poses every vertex in normalized
 * 0..1 sprite space before mapping it back to local units. Strike and Flinch only stamp start
 * times that later frames read. GroveSpark drifts, fades and destroys itself.
 */
using System.Collections.Generic; using UnityEngine;
namespace EmberGrove {
[DefaultExecutionOrder(100)]
public sealed class GroveLimbRig : MonoBehaviour { public int AttackStyle; public bool Guarding; public float Preparation;
 /// <summary>
 /// Start times of -10 keep both effects idle at launch: the strike curve gets t far past 1 and
 /// returns 0, and flinch recoil clamps to 0.
 /// </summary>
 public int Kind; SpriteRenderer source; Mesh mesh; MeshRenderer meshRenderer; Vector3[] vertices; Vector2[] normalized; Vector3 previous; Bounds bounds; Material material; MaterialPropertyBlock properties; float phase, walkBlend; float attackStarted=-10, attackDuration=.4f; float flinchStarted=-10; public void Flinch() { flinchStarted = Time.time; }
 public void Strike(float duration) { attackStarted=Time.time; attackDuration = duration; }
 /// <summary>
 /// Builds a 24 by 28 cell grid (725 vertices, 4032 triangle indices) whose UVs cover only the
 /// sprite's rect inside its texture. It needs sprite.sprite and a parent transform, and the hidden
 /// source renderer stays the reference for flip, sorting and colour.
 /// </summary>
 public void Initialize(SpriteRenderer sprite,int kind){ Kind=kind; source=sprite; bounds=sprite.sprite.bounds; previous=transform.parent.position; const int columns=24,rows=28; vertices=new Vector3[(columns+1)*(rows+1)]; normalized=new Vector2[vertices.Length]; Vector2[] uv=new Vector2[vertices.Length]; var rect=sprite.sprite.rect; var texture=sprite.sprite.texture; for(int row=0,index=0;row<=rows;row++) for(int column=0;column<=columns;column++,index++){Vector2 n=new Vector2(column/(float)columns,row/(float)rows); normalized[index]=n;vertices[index]=ToLocal(n); uv[index]=new Vector2((rect.x+n.x*rect.width)/texture.width,(rect.y+n.y*rect.height)/texture.height);} int[] triangles=new int[columns*rows*6]; for(int row=0,i=0;row<rows;row++) for(int column=0;column<columns;column++){int q=row*(columns+1)+column;triangles[i++]=q;triangles[i++]=q+columns+1;triangles[i++]=q+1;triangles[i++]=q+1;triangles[i++]=q+columns+1;triangles[i++]=q+columns+2;} mesh=new Mesh{name="Articulated illustration"}; mesh.MarkDynamic(); mesh.vertices=vertices; mesh.uv=uv; mesh.triangles=triangles; mesh.RecalculateBounds(); var part=new GameObject("Animated limbs",typeof(MeshFilter),typeof(MeshRenderer)); part.transform.SetParent(transform,false); part.GetComponent<MeshFilter>().sharedMesh=mesh; meshRenderer=part.GetComponent<MeshRenderer>(); material=new Material(Shader.Find("Sprites/Default")){mainTexture=texture}; meshRenderer.sharedMaterial=material; properties=new MaterialPropertyBlock(); source.enabled=false; }
 Vector3 ToLocal(Vector2 p){ return new Vector3(bounds.min.x+p.x*bounds.size.x,bounds.min.y+p.y*bounds.size.y,0); }
 static Vector2 Rotate(Vector2 p,Vector2 pivot,float degrees){ float r=degrees*Mathf.Deg2Rad; Vector2 d=p-pivot; return pivot+new Vector2(d.x*Mathf.Cos(r)-d.y*Mathf.Sin(r),d.x*Mathf.Sin(r)+d.y*Mathf.Cos(r)); }
 static float Mask(float a,float b,float value) { return Mathf.SmoothStep(0,1,Mathf.InverseLerp(a,b,value)); }
 /// <summary>
 /// Works in normalized sprite space; kinds 1, 2 and 4 return early, every other kind gets the leg
 /// gait, and kind 0 also swings its arms.
 /// </summary>
 public static Vector2 Pose(Vector2 p,int kind,float phase,float walk,float strike) { var origin=p; float swing=Mathf.Sin(phase)*walk;
  if(kind==1) { p.x=.5f+(p.x-.5f)*(1-swing*.08f-strike*.12f); p.y*=1+swing*.1f+strike*.2f; return p; }
  if(kind==2) { float wave=Mathf.Sin(phase*1.5f)*22+strike*25; float bodyMask=Mask(.1f,.4f,Mathf.Abs(p.x-.5f)); var moved=Rotate(p,new Vector2(.5f,.5f),p.x<.5f?wave:-wave); return Vector2.Lerp(p,moved,bodyMask); }
  if(kind==4){p.y+=strike*.16f*Mask(.4f,.75f,p.y);return p;}
  bool left=p.x<.5f,legRegion=p.y<.43f;
  // Legs run half a cycle apart, and step keeps only the forward half of each gait to bend the
  // knee and lift the foot.
  if(legRegion) { float gait=Mathf.Sin(phase+(left?0:Mathf.PI)),step=Mathf.Max(0,gait),mask=1-Mask(.28f,.43f,p.y); Vector2 legPivot=new Vector2(left?.35f:.65f,.4f);
   p=Vector2.Lerp(p,Rotate(p,legPivot,gait*24*walk*(kind==3?1.2f:1)),mask); float lowerMask=1-Mask(.15f,.27f,origin.y); p=Vector2.Lerp(p,Rotate(p,new Vector2(left?.35f:.65f,.23f),-step*32*walk),lowerMask); p.y+=step*.065f*walk*mask; }
  if(kind==0&&origin.y>.32f&&origin.y<.76f) { float armMask=Mask(.11f,.24f,Mathf.Abs(origin.x-.5f))*(1-Mask(.64f,.76f,origin.y))*Mask(.32f,.43f,origin.y);
   // The arm rotates the unposed point, so inside the mask it overrides the leg result; a strike
   // turns the right arm 65 degrees but the left only 20.
   float arm=(left?-swing:swing)*24+(left?-strike*20:strike*65); p=Vector2.Lerp(p,Rotate(origin,new Vector2(left?.28f:.72f,.68f),arm),armMask); }
  return p; }
 /// <summary>
 /// Anticipation dip to -0.22 by t=0.18, peak 1 at t=0.48, back to 0 at t=1; e.g. t=0.33 gives
 /// smoothstep 0.5, so -0.22+1.22*0.5=0.39.
 /// </summary>
 public static float ActionCurve(float t){ if(t<0||t>=1)return 0; if(t<.18f)return Mathf.Lerp(0,-.22f,Mathf.SmoothStep(0,1,t/.18f)); if(t<.48f)return Mathf.Lerp(-.22f,1,Mathf.SmoothStep(0,1,(t-.18f)/.3f)); return Mathf.Lerp(1,0,Mathf.SmoothStep(0,1,(t-.48f)/.52f)); }
 Vector2 DetailedPose(Vector2 p){
  // Each attack style sets left and right arm angles scaled by the strike amount; Preparation
  // raises both arms and Guarding lifts the left 60 degrees more.
  float s=StrikeAmount(); Vector2 q=Pose(p,Kind,phase,walkBlend,s); if(Kind==0){ bool left=p.x<.5f; float mask=Mask(.10f,.25f,Mathf.Abs(p.x-.5f))*(1-Mask(.62f,.76f,p.y))*Mask(.32f,.43f,p.y); float weapon=AttackStyle==2?(left?-90:95)*s:AttackStyle==1?(left?25:-105)*s:AttackStyle==3?(left?-65:80)*s:AttackStyle==4?(left?-10:30)*s:0; weapon+=Preparation*(left?-25:-65);if(Guarding&&left)weapon-=60;
   if(weapon!=0)q=Vector2.Lerp(q,Rotate(p,new Vector2(left?.28f:.72f,.67f),weapon),mask);
   float breathe=Mask(.35f,.55f,p.y)*(1-Mask(.7f,.85f,p.y)); q.y+=Mathf.Sin(Time.time*2.4f+phase*.1f)*.006f*breathe*(1-walkBlend);
   // Recoil falls linearly from 1 to 0 over 0.28 s after Flinch, tilting the upper body back about
   // (0.5, 0.3).
   float recoil=Mathf.Clamp01(1-(Time.time-flinchStarted)/.28f); q=Vector2.Lerp(q,Rotate(q,new Vector2(.5f,.3f),-12*recoil),Mask(.25f,.6f,p.y));
  } if(Kind==3&&p.y<.4f)q.x+=s*(p.x>.5f?.13f:-.07f);
  return q; }
 float StrikeAmount(){ return ActionCurve((Time.time-attackStarted)/Mathf.Max(.05f,attackDuration)); }
 /// <summary>
 /// Poses one fixed point with this frame's curves, and mirrors it like flipX when left is set.
 /// </summary>
 public Vector3 GripWorld(bool left){ Vector3 local=ToLocal(DetailedPose(new Vector2(.68f,.49f))); if(left)local.x=-local.x; return transform.TransformPoint(local);} 
 void LateUpdate(){ if(source==null||mesh==null||vertices==null||meshRenderer==null)return; if(properties==null)properties=new MaterialPropertyBlock(); float speed=Time.deltaTime>0?(transform.parent.position-previous).magnitude/Time.deltaTime:0;
  // walkBlend reaches full in 1/8 s; phase advances at speed*5 rad/s clamped to 7..15 while moving
  // (speed 2 gives 10), else 2, or 7 for kind 2.
  previous=transform.parent.position; walkBlend=Mathf.MoveTowards(walkBlend,speed>.08f?1:0,Time.deltaTime*8); phase+=Time.deltaTime*(speed>.08f?Mathf.Clamp(speed*5,7,15):(Kind==2?7:2));
  for(int i=0;i<vertices.Length;i++){Vector3 point=ToLocal(DetailedPose(normalized[i]));if(source.flipX)point.x=-point.x;vertices[i]=point;}
  mesh.vertices=vertices;mesh.RecalculateBounds(); meshRenderer.sortingOrder=source.sortingOrder;meshRenderer.sortingLayerID=source.sortingLayerID;properties.SetColor("_Color",source.color);meshRenderer.SetPropertyBlock(properties);}
 void OnDestroy(){if(mesh!=null)Destroy(mesh);if(material!=null)Destroy(material);} }
public sealed class GroveSpark : MonoBehaviour { Vector2 velocity; float remaining,duration;SpriteRenderer sprite; LineRenderer line; public void Initialize(Vector2 v,float time){velocity=v;remaining=duration=time;sprite=GetComponent<SpriteRenderer>();line=GetComponent<LineRenderer>();}
 /// <summary>
 /// Unscaled time keeps sparks moving and fading while the game is paused or slowed; alpha falls
 /// linearly with remaining/duration.
 /// </summary>
 void Update() { remaining-=Time.unscaledDeltaTime; if(remaining<=0){Destroy(gameObject);return;} transform.position+=(Vector3)(velocity*Time.unscaledDeltaTime); if(sprite!=null){var c=sprite.color;c.a=remaining/duration;sprite.color=c;} if(line!=null){var start=line.startColor;var end=line.endColor;start.a=end.a=remaining/duration;line.startColor=start;line.endColor=end;}} void OnDestroy(){if(line!=null)Destroy(line.sharedMaterial);} }}
