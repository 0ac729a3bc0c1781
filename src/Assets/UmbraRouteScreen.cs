/*
 * Draws a full-screen route menu with immediate-mode GUI. Each level of a loaded sequence appears
 * as a circle on a horizontally scrollable band, marked as locked, open or completed, with best
 * times taken from saved progress. Show must run before drawing, because it loads the sequence,
 * progress and font that OnGUI reads. Unlocking is linear: every level up to the first one with no
 * saved result is playable. PlaySelected re-reads progress, stores the chosen scene as resumeScene
 * in PlayerPrefs, and loads that scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Umbra
{
    public sealed class UmbraRouteScreen : MonoBehaviour
    {
        private static readonly Color Back = new Color(0.055f, 0.080f, 0.13f);
        private static readonly Color Cyan = new Color(0.64f, 0.92f, 0.96f);
        private static readonly Color Muted = new Color(0.49f, 0.59f, 0.70f);
        /// <summary>
        /// selected indexes sequence.levels. Arrow keys can move it onto a locked level, so callers
        /// must check IsUnlocked before acting on it.
        /// </summary>
        private UmbraLevelSequence sequence; private UmbraJourneyProgress progress; private Font font; private int selected;
        /// <summary>
        /// Keyed by the segment's delta and width, so segments of the same shape at different
        /// positions share one white texture that is tinted when drawn.
        /// </summary>
        private readonly Dictionary<string, Texture2D> lines = new Dictionary<string, Texture2D>();
        /// <summary>
        /// dragStart and dragScroll record the mouse position and scroll at the press, so a drag
        /// sets scroll from those values instead of adding up small moves.
        /// </summary>
        private float scroll; private bool dragging; private Vector2 dragStart; private float dragScroll; private string error;
        /// <summary>
        /// Both values are in the 1600x900 virtual layout: the distance between level centres and
        /// the width of the visible band.
        /// </summary>
        private const float Spacing = 275f, ViewWidth = 1480f;
        public int Selected { get { return selected; } }
        /// <summary>
        /// Returns the index of the first level with no saved result. It returns 0 when there is no
        /// save, the last index when every level has a result, and -1 when there are no levels.
        /// Example: with five levels and results for levels 0 and 1, it returns 2, so levels 0 to 2
        /// are unlocked.
        /// </summary>
        public static int LastUnlocked(UmbraLevelSequence order, UmbraJourneyProgress save)
        {
            if (order == null || order.levels.Count == 0) return -1;
            for (int i = 0; i < order.levels.Count; i++)
                if (save == null || save.results == null || !save.results.Exists(r => r.level == order.levels[i].scenePath)) return i;
            return order.levels.Count - 1;
        }
        private bool IsUnlocked(int index) { return index >= 0 && index <= LastUnlocked(sequence, progress); }
        public void Show(string preferred)
        {
            sequence = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            progress = UmbraMainMenu.ReadProgress();
            if (progress.results == null) progress.results = new List<UmbraJourneyProgress.Result>();
            font = Resources.Load<Font>("Fonts/ScienceGothic-SemiBold");
            // Clamping keeps the first selection from landing beyond the last unlocked level. If
            // LastUnlocked returns -1, the upper bound becomes 0.
            selected = sequence == null ? 0 : Mathf.Clamp(sequence.IndexOf(preferred), 0, Mathf.Max(0, LastUnlocked(sequence, progress)));
            // Level centres sit at 150+i*Spacing-scroll, so this scroll places the selected centre
            // at x=450. For level 4 it gives 1100-300=800, which MaxScroll then caps.
            scroll = Mathf.Clamp(selected * Spacing - 300f, 0f, MaxScroll);
            dragging = false; error = null; enabled = true;
        }
        private int Count { get { return sequence == null ? 0 : sequence.levels.Count; } }
        /// <summary>
        /// Adds margins of 150 on each side of the last centre. Six levels give 5*275+300=1675, so
        /// MaxScroll is 195; five or fewer levels leave MaxScroll at 0.
        /// </summary>
        private float ContentWidth { get { return Mathf.Max(ViewWidth, (Count - 1) * Spacing + 300f); } }
        private float MaxScroll { get { return ContentWidth - ViewWidth; } }
        private UmbraJourneyProgress.Result Result(int index) { return progress.results.Find(r => r.level == sequence.levels[index].scenePath); }
        public void Close() { dragging = false; enabled = false; }
        public void PlaySelected()
        {
            // Progress is reloaded so that the unlock check and the save written below reflect the
            // latest stored data.
            if (Count == 0) return; progress = UmbraMainMenu.ReadProgress();
            if (!IsUnlocked(selected)) { error = "Сначала пройдите предыдущие уровни"; return; }
            string path = sequence.levels[selected].scenePath;
            if (!Application.CanStreamedLevelBeLoaded(path)) { error = "Уровень недоступен в сборке"; return; }
            // Writes the whole progress object back with resumeScene updated. Time.timeScale is
            // reset because a paused value would carry over into the loaded scene.
            progress.resumeScene = path; PlayerPrefs.SetString(UmbraMainMenu.SaveKey, JsonUtility.ToJson(progress)); PlayerPrefs.Save(); Time.timeScale = 1; SceneManager.LoadScene(path);
        }
        private void Fill(Rect r, Color c, float radius = 0) { GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, radius); }
        /// <summary>
        /// The inset fill uses Back, so the result only looks like an outline when drawn over the
        /// Back background.
        /// </summary>
        private void Outline(Rect r, Color c, float width = 3, float radius = 18) { Fill(r, c, radius); Fill(new Rect(r.x+width,r.y+width,r.width-width*2,r.height-width*2), Back, Mathf.Max(0,radius-width)); }
        private void Label(Rect r, string text, int size, Color color, TextAnchor align = TextAnchor.MiddleLeft)
        {
            GUIStyle style = new GUIStyle(GUI.skin.label) { font = font, fontSize = size, alignment = align, wordWrap = false, normal = { textColor = color } };
            while (style.fontSize > 12 && style.CalcSize(new GUIContent(text)).x > r.width) style.fontSize--;
            GUI.Label(r, text, style);
        }
        private bool Button(Rect r, string text, bool primary, int size)
        {
            if (!GUI.enabled) { Fill(r, new Color(0.18f,.22f,.28f),9); Label(r,text,size,Muted,TextAnchor.MiddleCenter); return false; }
            if (primary) Fill(r, r.Contains(UnityEngine.Event.current.mousePosition) ? Color.white : Cyan, 9); else Outline(r, Muted, 2, 8);
            // The visuals are drawn first, then an invisible UmbraAudio.Button over the same rect
            // supplies the click result.
            Label(r, text, size, primary ? Back : Color.white, TextAnchor.MiddleCenter); return UmbraAudio.Button(r, GUIContent.none, GUIStyle.none);
        }
        void Line(Vector2 a, Vector2 b, Color color, float width = 3)
        {
            // The texture covers the segment's bounding box padded by radius on every side. For
            // a=(0,0), b=(105,0) and width 3, radius is 2.5, giving w=110 and h=5.
            Vector2 delta=b-a; string key=delta.x+":"+delta.y+":"+width; float radius=width/2+1; int w=Mathf.CeilToInt(Mathf.Abs(delta.x)+radius*2),h=Mathf.CeilToInt(Mathf.Abs(delta.y)+radius*2);
            if(!lines.TryGetValue(key,out Texture2D texture))
            {
                texture=new Texture2D(w,h,TextureFormat.RGBA32,false){filterMode=FilterMode.Bilinear,wrapMode=TextureWrapMode.Clamp}; lines[key]=texture;
                // start is the position of point a inside the texture, shifted so that negative
                // deltas still fall within it.
                Color[] pixels=new Color[w*h]; Vector2 start=new Vector2(delta.x<0?-delta.x:0,delta.y<0?-delta.y:0)+Vector2.one*radius;
                // For each pixel, t clamped to 0..1 projects the pixel onto the segment. Alpha
                // fades over about one pixel around distance width/2, which gives smooth edges and
                // round caps. Rows are flipped because texture rows run upward while GUI y runs
                // downward.
                for(int y=0;y<h;y++) for(int x=0;x<w;x++){Vector2 p=new Vector2(x+.5f,h-y-.5f)-start;float t=delta.sqrMagnitude>0?Mathf.Clamp01(Vector2.Dot(p,delta)/delta.sqrMagnitude):0;pixels[y*w+x]=new Color(1,1,1,Mathf.Clamp01(width/2+.5f-(p-delta*t).magnitude));}
                texture.SetPixels(pixels); texture.Apply();
            }
            Color old=GUI.color; GUI.color=color; GUI.DrawTexture(new Rect(Mathf.Min(a.x,b.x)-radius,Mathf.Min(a.y,b.y)-radius,w,h),texture); GUI.color=old;
        }
        /// <summary>
        /// The cached textures are created at runtime and are not released with the component, so
        /// they are destroyed here.
        /// </summary>
        private void OnDestroy() { foreach(Texture2D texture in lines.Values) Destroy(texture); }
        private void OnGUI()
        {
            GUI.depth=-100;
            // The screen is filled before the matrix changes, so the letterbox area is covered
            // too. After that, layout and mouse positions use a 1600x900 canvas scaled uniformly
            // and centred.
            Matrix4x4 was = GUI.matrix; Fill(new Rect(0,0,Screen.width,Screen.height),Back,0); float scale=Mathf.Min(Screen.width/1600f,Screen.height/900f); GUI.matrix=Matrix4x4.TRS(new Vector3((Screen.width-1600f*scale)/2,(Screen.height-900f*scale)/2),Quaternion.identity,Vector3.one*scale);
            Label(new Rect(60,25,700,105),"UMBRA",88,Color.white); Label(new Rect(60,132,750,65),"ПУТЕШЕСТВИЕ",48,Cyan);
            int done = 0; for(int i=0;i<Count;i++) if(Result(i)!=null) done++;
            Label(new Rect(60,205,650,50),done+" из "+Count,32,Color.white); Label(new Rect(910,42,630,45),"ВРЕМЯ МАРШРУТА",28,Muted,TextAnchor.MiddleRight);
            Label(new Rect(910,95,630,60),UmbraJourneyProgress.Lunar(progress.TotalTurns)+" лунных суток",40,Cyan,TextAnchor.MiddleRight); Label(new Rect(910,155,630,45),"≈ "+UmbraJourneyProgress.Earth(progress.TotalTurns)+" земных дней",30,Color.white,TextAnchor.MiddleRight);
            Rect band = new Rect(60,310,ViewWidth,Spacing); UnityEngine.Event e = UnityEngine.Event.current;
            if(e.type==EventType.ScrollWheel && band.Contains(e.mousePosition)){scroll=Mathf.Clamp(scroll+e.delta.y*85+e.delta.x*85,0,MaxScroll);e.Use();}
            // Arrow keys re-centre the view using the same formula as Show.
            if(e.type==EventType.KeyDown){ if(e.keyCode==KeyCode.Escape){Close();e.Use();} else if(Count>0 && (e.keyCode==KeyCode.LeftArrow||e.keyCode==KeyCode.RightArrow)){selected=Mathf.Clamp(selected+(e.keyCode==KeyCode.RightArrow?1:-1),0,Count-1);scroll=Mathf.Clamp(selected*Spacing-300,0,MaxScroll);e.Use();}}
            if(e.type==EventType.MouseDown && e.button==0 && band.Contains(e.mousePosition)){dragging=true;dragStart=e.mousePosition;dragScroll=scroll;e.Use();}
            if(e.type==EventType.MouseDrag && dragging){scroll=Mathf.Clamp(dragScroll-(e.mousePosition.x-dragStart.x),0,MaxScroll);e.Use();}
            // A release within 8 units of the press counts as a click. It selects the nearest
            // centre if that centre is within 95 units. Example: with scroll 0 and the mouse at
            // band-local x 430, (430-150)/275 rounds to 1, the centre is at 425, and the offset of
            // 5 selects level 1.
            if(e.type==EventType.MouseUp && dragging){ if(Vector2.Distance(dragStart,e.mousePosition)<8&&band.Contains(e.mousePosition)){int i=Mathf.RoundToInt((e.mousePosition.x-band.x+scroll-150)/Spacing); if(i>=0&&i<Count&&Mathf.Abs(e.mousePosition.x-band.x+scroll-(150+i*Spacing))<95)selected=i;} dragging=false;e.Use();}
            GUI.BeginGroup(band);
            // Circles more than one Spacing outside the view are skipped.
            for(int i=0;i<Count;i++){float x=150+i*Spacing-scroll; if(x<-Spacing||x>ViewWidth+Spacing)continue;float y=135;
                // Draws the connector to the next level: a straight run, a 17-unit dip, then a
                // straight run to the next centre.
                if(i<Count-1){Line(new Vector2(x,y),new Vector2(x+105,y),Muted);Line(new Vector2(x+105,y),new Vector2(x+140,y+17),Muted);Line(new Vector2(x+140,y+17),new Vector2(x+175,y),Muted);Line(new Vector2(x+175,y),new Vector2(x+Spacing,y),Muted);}
                bool current=i==selected,completed=Result(i)!=null,open=IsUnlocked(i); float size=current?185:150; Rect circle=new Rect(x-size/2,y-size/2,size,size);
                if(current)Outline(new Rect(circle.x-10,circle.y-10,size+20,size+20),Cyan,3,28);
                Outline(circle,!open?new Color(.27f,.33f,.42f):(current||completed?Cyan:Muted),current?4:3,20);
                Label(new Rect(circle.x,circle.y+15,size,size-30),(i+1).ToString("00"),current?65:57,!open?Muted:(completed&&!current?Cyan:Color.white),TextAnchor.MiddleCenter);
                if(!open){Rect padlock=new Rect(circle.xMax-45,circle.yMax-36,24,19);Outline(new Rect(padlock.x+5,padlock.y-12,14,19),Muted,3,7);Fill(padlock,Muted,3);Fill(new Rect(padlock.x+10,padlock.y+6,4,8),Back,1);}
                else if(completed){Vector2 tick=new Vector2(circle.xMax-48,circle.yMax-29);Line(tick,tick+new Vector2(10,10),Cyan,5);Line(tick+new Vector2(10,10),tick+new Vector2(28,-11),Cyan,5);}
            }
            GUI.EndGroup();
            if(Count>0){UmbraJourneyProgress.Result current=Result(selected);
                // LastUnlocked+1 is the 1-based number of the first unfinished level.
                if(!IsUnlocked(selected)){Label(new Rect(60,630,970,75),(selected+1).ToString("00")+" — Заблокировано",44,Muted);Label(new Rect(60,710,970,55),"Сначала пройдите уровень "+(LastUnlocked(sequence,progress)+1).ToString("00"),28,Muted);}
                else if(current==null)Label(new Rect(60,645,970,95),(selected+1).ToString("00")+" — Не пройдено",48,Color.white);
                else {Label(new Rect(60,620,970,50),(selected+1).ToString("00")+" — Лучшее время",32,Color.white);Label(new Rect(60,674,970,74),UmbraJourneyProgress.Lunar(current.BestTurns)+" лунных суток",56,Cyan);Label(new Rect(60,748,970,45),"≈ "+UmbraJourneyProgress.Earth(current.BestTurns)+" земных дней",32,Color.white);}
                // GUI.enabled drives Button's disabled branch and is then restored, so the menu
                // button below stays clickable.
                GUI.enabled=IsUnlocked(selected); if(Button(new Rect(1090,680,450,88),!GUI.enabled?"Заблокировано":(current==null?"Продолжить":"Пройти снова"),true,36))PlaySelected(); GUI.enabled=true;
            }else Label(new Rect(60,650,900,70),"В маршруте пока нет уровней",35,Color.white);
            if(Button(new Rect(60,825,250,46),"В главное меню",false,21))Close();
            // The knob width is proportional to the visible fraction, with a minimum of 60.
            // Pressing or dragging inside the taller hit area sets scroll so that the knob centre
            // follows the mouse.
            if(MaxScroll>0){Rect track=new Rect(360,842,1180,12);Fill(track,Muted,5);float knob=Mathf.Max(60,track.width*ViewWidth/ContentWidth);Fill(new Rect(track.x+(track.width-knob)*scroll/MaxScroll,track.y-2,knob,16),Cyan,6);if(e.type==EventType.MouseDown||e.type==EventType.MouseDrag)if(new Rect(track.x,track.y-15,track.width,42).Contains(e.mousePosition)){scroll=Mathf.Clamp01((e.mousePosition.x-track.x-knob/2)/(track.width-knob))*MaxScroll;e.Use();}}
            // An error stays visible until Show clears it. Restoring the matrix keeps the scaling
            // from leaking into other GUI code.
            if(!string.IsNullOrEmpty(error))Label(new Rect(60,785,950,35),error,22,Color.white); GUI.matrix=was;
        }
    }
}
