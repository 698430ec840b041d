/// <summary>
/// Screen that only writes a location description into its label.
/// </summary>
public class HomeScreen : UIScreen
{
    [UnityEngine.SerializeField] private UILabel _descriptionLabel;

    public void SetLocationDescription(string description){
        _descriptionLabel.text = description;
    }
}
