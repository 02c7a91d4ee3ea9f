/*
 * Four client detail states; Reply is value 0, so it is the default, not Normal.
 */
namespace Assets.Scripts.UI {
    public enum ClientDetailsState {
        Reply,
        Normal,
        Equipments,
        Description
    }
}
