// Stand-in for the Unity engine, which is not rebuilt here. AgvClient.cs names the namespace
// with `using UnityEngine;` and uses nothing from it, so the namespace alone is declared.
namespace UnityEngine
{
}
