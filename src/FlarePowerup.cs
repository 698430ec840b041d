/// <summary>
/// Powerup named "Flare Powerup" whose activation runs the base activation and then starts the Stop
/// coroutine with 4.0, 0.5 and State.INACTIVE.
/// </summary>
public class FlarePowerup : Powerup
{
    #region Properties (1) 

    public override string Name
    {
        get { return "Flare Powerup"; }
    }

    #endregion Properties 

    #region Methods (1) 

    // Protected Methods (1) 

    protected override void Activate()
    {
        base.Activate();

        StartCoroutine(Stop(4.0f, 0.5f, State.INACTIVE));
    }

    #endregion Methods 
}
