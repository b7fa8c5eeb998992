/*
 * Describes each sea phenomenon as an immutable record, lists eight of them in a fixed catalog,
 * and maps a phenomenon kind, two surface parameters u and v, a part index k and a time t to a
 * local-space point. The catalog index is the same kind id that Evaluate switches on and that
 * ObservationDirector uses to index its Effects array. The director reads each entry's Weather,
 * Night, Key, Name and Points to pick and announce phenomena.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
/// <summary>
/// Every field is readonly and set once by the constructor. Weather holds one weight per weather
/// value and is indexed by (int)env.Weather in ObservationDirector.Weight, so each entry supplies
/// five values; a zero there makes the phenomenon unselectable in that weather.
/// </summary>
public sealed class ObservationDefinition
{
    public readonly string Key, Name;
    public readonly int Points, Parts, U, V;
    public readonly float Duration;
    public readonly Color Color, Accent;
    public readonly float[] Weather;
    /// <summary>
    /// When true, ObservationDirector.Weight returns 0 for any hour strictly between 7 and 18.
    /// </summary>
    public readonly bool Night;
    public ObservationDefinition(string key,string name,int points,float duration,int parts,int u,int v,Color color,Color accent,float[] weather,bool night)
    {Key=key;Name=name;Points=points;Duration=duration;Parts=parts;U=u;V=v;Color=color;Accent=accent;Weather=weather;Night=night;}
}

public static class ObservationKernels
{
    /// <summary>
    /// Kind ids of the phenomena that ObservationVfx treats specially, each the index of its entry
    /// in Catalog: aurora, meteors, waterspout, whirlpool, convoy lanterns and glowing tide.
    /// </summary>
    public const int Aurora=0,Meteors=1,Waterspout=2,Whirlpool=3,ConvoyLanterns=5,GlowingTide=7;
    /// <summary>
    /// Order is significant: a catalog position is a kind id, and ObservationDirector.Spawn,
    /// PreviewNext and Evaluate all compare against those ids directly, so reordering entries
    /// changes which placement, preview and shape each phenomenon gets.
    /// </summary>
    public static readonly ObservationDefinition[] Catalog={
        new ObservationDefinition("aurora","Полярная завеса над морем",120,38,1,180,32,new Color(.12f,.63f,.42f),new Color(.33f,.19f,.52f),new[]{1f,1,0,0,0},true),
        new ObservationDefinition("meteors","Болид над проливом",150,25,3,64,6,new Color(.32f,.59f,.88f),new Color(1,.66f,.29f),new[]{1f,1,0,0,0},true),
        new ObservationDefinition("waterspout","Смерч из грозовой тучи",180,36,3,96,74,new Color(.13f,.17f,.19f),new Color(.45f,.49f,.48f),new[]{0f,1,0,1,3},false),
        new ObservationDefinition("rift","Пасть водоворота",220,32,5,160,8,new Color(.3f,.51f,.53f),new Color(.88f,.93f,.89f),new[]{0f,1,2,1,2},false),
        new ObservationDefinition("jellies","Всплытие глубинных медуз",160,34,27,40,12,new Color(.12f,.47f,.59f),new Color(.54f,.28f,.47f),new[]{1f,1,2,0,0},true),
        new ObservationDefinition("lanterns","Огни утонувшего конвоя",110,32,9,28,18,new Color(.31f,.83f,.69f),new Color(.1f,.32f,.37f),new[]{1f,1,3,0,0},true),
        new ObservationDefinition("mantas","Миграция морских скатов",190,34,12,78,32,new Color(.1f,.35f,.4f),new Color(.43f,.71f,.7f),new[]{1f,1,2,1,0},true),
        new ObservationDefinition("bloom","Светящийся прилив",130,32,4,160,12,new Color(.06f,.54f,.61f),new Color(.26f,.78f,.67f),new[]{1f,1,1,0,0},true)
    };

    /// <summary>
    /// Stateless, so it gives the same point for the same inputs; an unknown kind yields
    /// Vector3.zero. The shared locals are scratch values reused by several cases.
    /// </summary>
    public static Vector3 Evaluate(int kind,float u,float v,float k,float t)
    {
        float angle=0;float wave=0;float post=0;float value=0;float fall=0;float y=0;float x=0;
        switch(kind)
        {
            case 0:
                angle=u*6.283f;
                wave=Mathf.Sin(u*8f+t*.075f)+.25f*Mathf.Sin(u*27f-t*.12f);
                post=70f+26f*Mathf.Sin(u*11f+t*.09f)+15f*Mathf.Sin(u*31f-t*.05f);
                return new Vector3((u-.5f)*310f,72f+v*post+12f*wave+6f*Mathf.Sin(u*4f+t*.09f),22f*wave+6f*Mathf.Sin(u*20f+t*.08f));
            case 1:
                // Each part k is delayed 6.7 s inside a repeating 22 s cycle, and post is 1 only
                // during the first 2.8 s of that cycle; otherwise every coordinate is multiplied
                // by 0 and the part collapses to the origin. At t=8, k=1: angle=1.3, fall≈0.46 and
                // the part is visible. At t=10: angle=3.3, post=0.
                angle=t-k*6.7f;angle-=Mathf.Floor(angle/22f)*22f;fall=angle/2.8f;post=angle<2.8f?1:0;
                return new Vector3((95f-fall*215f+u*58f)*post,85f+(17f-fall*39f+u*11f+(v-.5f)*(1.3f-.9f*u))*post,(k*19f+Mathf.Sin(u*5f+t)*u*.7f)*post);
            case 2:
                // Part 1 spins faster (1.3) and is a low skirt whose height (1-v)²·10 falls toward
                // the rim. The other parts rise v·545, and v^3.4 keeps them narrow until near the
                // top. At v=0.5 with k=0 the radius is 3+48·0.095≈7.5.
                angle=u*6.283f-t*(k==1?1.3f:.43f)+v*6f;post=k==1?8f+v*29f:(k==2?7f:3f)+Mathf.Pow(v,3.4f)*(k==2?67f:48f);value=Mathf.Sin(v*4f+t*.08f)*v*18f;
                return new Vector3(Mathf.Cos(angle)*post+value+(t-18f)*.7f,k==1?Mathf.Pow(1f-v,2f)*10f:v*545f,Mathf.Sin(angle)*post+Mathf.Sin(v*7f+t*.12f)*v*11f);
            case 3:
                // Gives 1.65 turns over u with a radius growing from 5 to 32. Each part is rotated
                // a further 1.257 rad, so the five parts are spread about evenly around the
                // circle.
                angle=u*6.283f*1.65f-t*.28f+k*1.257f;post=5f+u*27f+(v-.5f)*(2f+u*3f);
                return new Vector3(Mathf.Cos(angle)*post,.2f+Mathf.Sin(u*15f-t*2f+k)*.25f,Mathf.Sin(angle)*post);
            case 4:
            {
                // Parts 0–2 are domes, one per school. Parts 3 and up are tentacles grouped eight
                // per school by (k-3)/8, each placed 45° (0.7854 rad) apart around its dome, which
                // accounts for the 27 parts.
                float school=k<3?k:Mathf.Floor((k-3f)/8f);float orbit=k<3?u*6.283f:((k-3f)%8f)*.7854f;float throb=1f+.14f*Mathf.Sin(t*1.2f+school*2.1f);
                float radius=k<3?Mathf.Sin(v*1.571f)*4.1f*throb:3.3f*(1f-u*.63f);float cx=Mathf.Sin(school*2.4f)*19f+(t-17f)*.52f;float cz=Mathf.Cos(school*2.4f)*13f;
                return new Vector3(cx+Mathf.Cos(orbit)*radius+(k<3?0:Mathf.Sin(u*8f+t*1.2f-u*1.6f+school)*u*2f+(v-.5f)*.11f),5f+school*1.3f+Mathf.Sin(t*.6f+school)*.65f+(k<3?Mathf.Cos(v*1.571f)*3.4f*throb:-u*10.5f),cz+Mathf.Sin(orbit)*radius+(k<3?0:Mathf.Cos(u*6f+t*.7f+school)*u*1.7f));
            }
            case 5:
            {
                // Parts 0–2 are rings, 3–5 flat strips and 6–8 vertical plumes. Type reduces k to
                // 0..2 within its group, which offsets x by (type-1)·17 and z by (type-1)²·6.
                float type=k<3?k:k<6?k-3:k-6;angle=u*6.283f;float half=.4f+Mathf.Sin(v*3.1416f)*.26f;float center=(type-1)*17f+(t-16f)*.65f;post=(type-1)*(type-1)*6f;
                return new Vector3(center+(k<3?Mathf.Cos(angle)*half:k<6?(u-.5f)*2.2f+Mathf.Sin(v*20f+t)*.15f:(u-.5f)*(1f+v*3f)+Mathf.Sin(v*6f+t*.8f+type)*v*1.6f),k<3?2.4f+Mathf.Sin(t*.8f+type)*.45f+v*1.1f:k<6?.13f+Mathf.Sin(u*15f+t)*.1f:3.2f+v*8f,post+(k<3?Mathf.Sin(angle)*half:k<6?(v-.5f)*11f:Mathf.Sin(v*5f+t*.5f)*v));
            }
            case 6:
            {
                // Plume selects one of two bodies. For k=4..7, floor((k-4)/2) gives 0,0,1,1. Parts
                // 0, 1, 10 and 11 are the broad vent surfaces shaped by arc; the other ranges
                // build the remaining body pieces.
                float side=v*2f-1f;float arc=Mathf.Sin(u*6.283f);float span=Mathf.Cos(u*6.283f);float plume=k<2?k:k<4?k-2:k<8?Mathf.Floor((k-4)/2):k<10?k-8:k-10;float vent=k<2||k>=10?1:0;float taper=Mathf.Pow(v,.85f);
                float cx=(plume-.5f)*29f+(t-17f)*.6f+(vent>0?arc*(14f-plume)*taper:k<4?Mathf.Sin(u*5f+t*.8f)*u*1.7f+side*.65f*(1f-u*.85f):k<8?(k%2==0?-1f:1f)*(1.2f+u*.9f)+side*.65f:Mathf.Cos(v*6.283f)*Mathf.Sin(u*3.14159f)*2.1f);
                float cy=(vent>0?span*8f*v*(1f-Mathf.Abs(arc)*.25f)+arc*arc*v*v*4f:k<4?8f+u*25f:k<8?-7.1f-u*3.8f:(u-.5f)*14f)+plume*16f;
                // Rotates the point about (bx, by) in the horizontal plane by -52° for body 0 and
                // 58° for body 1, treating cy as a z offset.
                float bx=(plume-.5f)*29f+(t-17f)*.6f,by=plume*16f,a=(plume<.5f?-52:58)*Mathf.Deg2Rad,c=Mathf.Cos(a),s=Mathf.Sin(a);
                return new Vector3(bx+(cx-bx)*c+(cy-by)*s,11f+plume*5f+Mathf.Sin(t*.3f+plume)*1.2f+(vent>0?Mathf.Sin(t*.75f-v*1.6f+plume*2f)*Mathf.Pow(Mathf.Abs(arc),1.5f)*v*v*4f+Mathf.Pow(1f-v*v,2f)*1.4f+arc*taper*(plume==0?.8f:-1.2f)+(k>=10?-1f:1f)*.55f*(1f-v*v):k<4?Mathf.Sin(u*4f+t)*u:k<8?Mathf.Sin(u*3.1416f)*.9f:.4f+Mathf.Sin(v*6.283f)*Mathf.Sin(u*3.14159f)*1.4f),by-(cx-bx)*s+(cy-by)*c);
            }
            case 7:
                // Strip k sits at z offset (k-1.5)·8, so the four parts lie at -12, -4, 4 and 12.
                // The band is 94 wide in x and drifts 1.15 units in -z per second measured from
                // t=16.
                x=(u-.5f)*94f;y=(v-.5f)*4.5f;post=Mathf.Sin(u*9f+k*2f+t*.2f)*3f+Mathf.Sin(u*23f-t*.3f)*.7f;
                return new Vector3(x,.16f+Mathf.Sin(u*16f+t)*.12f,(k-1.5f)*8f+y+post-(t-16f)*1.15f);
            default:return Vector3.zero;
        }
    }
}
}
