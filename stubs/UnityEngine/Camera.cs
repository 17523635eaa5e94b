// Stands in for Unity's Camera.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
    }
}
