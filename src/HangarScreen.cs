/// <summary>
/// Screen that on Awake shows its Android object and hides its iOS object.
/// </summary>
public class HangarScreen : UIScreen{
    [UnityEngine.SerializeField] private UnityEngine.GameObject _ios;
    [UnityEngine.SerializeField] private UnityEngine.GameObject _android;
    
    private void Awake()
    {
        _android.SetActive(true);
        _ios.SetActive(false);
    }
}
