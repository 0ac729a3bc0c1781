/*
 * Animates drifting dust grains as one dynamic mesh with one camera-facing quad per grain.
 * Initialize must run first: it sizes the grain, vertex and color arrays from the board, builds
 * the uv and index buffers once, and attaches a renderer using the LunarDust shader. Each
 * LateUpdate moves every grain with Wind, bobs its height on a sine, respawns any grain far
 * outside the view at an upwind edge, and rewrites the vertex positions and colors.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Umbra
{
    public sealed class UmbraSolarDust : MonoBehaviour
    {
        private struct Grain { public Vector3 center; public float phase, size, speed, height; public byte opacity; }
        private Grain[] grains; private Vector3[] vertices; private Color32[] colors;
        /// <summary>
        /// The fixed seed gives the same layout and respawn sequence on every run; seeded stays
        /// false until the first Advance places every grain at a random viewport point.
        /// </summary>
        private Camera view; private Mesh mesh; private Material material; private readonly System.Random random = new System.Random(1297); private bool seeded;
        public Vector3 Wind { get; set; }
        private float Range(float low, float high) { return Mathf.Lerp(low, high, (float)random.NextDouble()); }
        private Grain Spawn(Vector2 viewport, Vector3 forward)
        {
            // lift uses the same height-plus-sine formula as Advance, so a new grain starts at the
            // altitude it will have on its next step.
            float phase = Range(0f, Mathf.PI*2f), height = Range(.30f,.47f), lift=height+.10f*Mathf.Sin(phase);
            Vector3 floor = view.ViewportToWorldPoint(new Vector3(viewport.x,viewport.y,0));
            // Slides from the camera-plane point along the view direction until y equals lift,
            // which needs forward.y to be nonzero; opacity truncates to 44 through 83.
            return new Grain { center=floor+forward*((lift-floor.y)/forward.y), phase=phase, height=height, size=Range(.045f,.075f), speed=Range(.21f,.36f), opacity=(byte)Range(44,84) };
        }
        private Vector2 EntryPoint(Vector2 flow, Vector2 margin)
        {
            Vector2 point=new Vector2(Range(-margin.x,1+margin.x),Range(-margin.y,1+margin.y));
            // Snaps x to the upwind edge with probability |flow.x| over |flow.x|+|flow.y|,
            // otherwise snaps y: flow (3,1) gives the left edge three times in four. Zero flow
            // always picks the top edge.
            if(Range(0,Mathf.Abs(flow.x)+Mathf.Abs(flow.y))<Mathf.Abs(flow.x)) point.x=flow.x>0?-margin.x:1+margin.x; else point.y=flow.y>0?-margin.y:1+margin.y;
            return point;
        }
        public void Initialize(UmbraBoard layout, Camera camera)
        {
            // A 10 by 8 board gives 16*14*0.23 = 51.52, rounded to 52 grains.
            view=camera; int count=Mathf.Clamp(Mathf.RoundToInt((layout.Columns+6)*(layout.Rows+6)*0.23f),25,175);
            grains=new Grain[count]; vertices=new Vector3[count*4]; colors=new Color32[vertices.Length]; Vector2[] uv=new Vector2[vertices.Length]; int[] indices=new int[count*6];
            // Corners run bottom-left, bottom-right, top-left, top-right, the order Advance writes
            // them, so each quad is the triangles (v, v+2, v+1) and (v+1, v+2, v+3).
            for(int i=0;i<count;i++){ int v=i*4,t=i*6;uv[v]=Vector2.zero;uv[v+1]=Vector2.right;uv[v+2]=Vector2.up;uv[v+3]=Vector2.one;indices[t]=v;indices[t+1]=v+2;indices[t+2]=v+1;indices[t+3]=v+1;indices[t+4]=v+2;indices[t+5]=v+3;}
            mesh=new Mesh(); mesh.name="Drifting lunar dust"; mesh.MarkDynamic(); mesh.vertices=vertices; mesh.uv=uv; mesh.triangles=indices; gameObject.AddComponent<MeshFilter>().sharedMesh=mesh;
            material=new Material(Resources.Load<Shader>("LunarDust"));
            MeshRenderer renderer=gameObject.AddComponent<MeshRenderer>(); renderer.sharedMaterial=material; renderer.shadowCastingMode=ShadowCastingMode.Off; renderer.receiveShadows=false;
        }
        private void LateUpdate() { Advance(Time.deltaTime); }
        private void Advance(float dt)
        {
            float unit=Mathf.Max(1,view.orthographicSize/8), height=view.orthographicSize;
            // Dividing the right component by aspect puts the wind in viewport units on both axes,
            // as the margins and EntryPoint use.
            Vector2 flow=new Vector2(Vector3.Dot(Wind,view.transform.right)/view.aspect,Vector3.Dot(Wind,view.transform.up));
            float visualScale=.030f+.075f*unit/(2*height); Vector2 margin=new Vector2(visualScale/view.aspect,visualScale);
            for(int i=0;i<grains.Length;i++){
                Grain g=seeded?grains[i]:Spawn(new Vector2(Range(0,1),Range(0,1)),view.transform.forward);
                g.phase+=dt*.50f; g.center+=Wind*(g.speed*dt); g.center.y=g.height+.10f*Mathf.Sin(g.phase);
                // A grain is replaced only past twice the margin, while EntryPoint places it
                // within one margin, so a fresh grain is not respawned at once.
                Vector3 screen=view.WorldToViewportPoint(g.center); bool gone=screen.x<-2*margin.x||screen.x>1+2*margin.x||screen.y<-2*margin.y||screen.y>1+2*margin.y;
                if(gone)g=Spawn(EntryPoint(flow,margin),view.transform.forward);
                grains[i]=g; Color32 color=new Color32(211,222,248,g.opacity);
                Vector3 across=view.transform.right*(g.size*unit), up=view.transform.up*(g.size*unit); int v=i*4;
                vertices[v]=g.center-across-up;vertices[v+1]=g.center+across-up;vertices[v+2]=g.center-across+up;vertices[v+3]=g.center+across+up;colors[v]=colors[v+1]=colors[v+2]=colors[v+3]=color;
            }
            // Bounds are recomputed so culling follows the moved grains.
            seeded=true; mesh.vertices=vertices; mesh.colors32=colors; mesh.RecalculateBounds();
        }
        /// <summary>
        /// Mesh and material are created by Initialize at runtime, so this component destroys them.
        /// </summary>
        private void OnDestroy(){ UnityEngine.Object.Destroy(mesh); UnityEngine.Object.Destroy(material);}
    }
}
