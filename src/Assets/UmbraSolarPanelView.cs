using UnityEngine;
namespace Umbra { public sealed class UmbraSolarPanelView : MonoBehaviour{ public Renderer cells; public Material poweredMaterial,shadedMaterial; public void SetPowered(bool powered){if(cells!=null)cells.sharedMaterial=powered?poweredMaterial:shadedMaterial;} } }
