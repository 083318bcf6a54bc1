/*
 * Animates the currency counter after a command, starting from the balance before the command's
 * delta. Only player commands, or calls with forceUpdate, animate; gains and losses take different
 * count paths.
 */
using Global;
using Model.Buildings;
using Model.Commands;
using Utils;
using View.Handlers;
using Buildings = View.Buildings;
using Type = Model.Type;

namespace Controller {
    public class InterfaceController : MonoSingleton<InterfaceController> {
        public void UpdateInterfaceWithCommand(Command command, bool forceUpdate = false) {
 
            // Reconstructs the old balance, assuming the delta is already applied, e.g. current
            // 130 with delta 30 gives 100.
            int previousCurrencyValue = GameController.Instance.GameState.currency -
                                        command.currencyDelta;
            if (command.isPlayerCommand || forceUpdate) {
                if (command.currencyDelta > 0) {
                    // For a gain, the building's cost is passed as the count-down amount and delta
                    // plus cost as the count-up amount. A command without a building uses a cost
                    // of 0.
                    int buildingCost = command.building?.Type.CreateBuilding().Cost ?? 0;
                    int maxTweenTime = 2;
                    // Water pumps count up for longer, 5 seconds instead of 2.
                    if (command.building is {Type: Type.WaterPump}) maxTweenTime = 5;

                    UIHandler.Instance.CountDownUpBy(previousCurrencyValue,
                        buildingCost,
                        command.currencyDelta + buildingCost, timeDown: 1, timeUp: maxTweenTime, delay: 0);
                }
                else if (command.currencyDelta < 0) {
                    UIHandler.Instance.CountDownUpBy(previousCurrencyValue,
                        -command.currencyDelta,
                        0, timeDown: 1, timeUp: 0, delay: 0);
                }
            }
        }
    }
}
