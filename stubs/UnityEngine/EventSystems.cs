// Stand-in for UnityEngine.EventSystems' pointer-down interface (the engine is not rebuilt here).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public class PointerEventData { }
}
