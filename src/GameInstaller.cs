using Zenject;

/// <summary>
/// The game scene's installer: binds what the [Inject] members of the scene ask for, the signals
/// the game fires for the quest system.
/// </summary>
public class GameInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.DeclareSignal<PlayerSignal>();
        Container.DeclareSignal<InventorySignal>();
        Container.DeclareSignal<CraftSignal>();
        Container.DeclareSignal<AttackSignal>();
    }
}
