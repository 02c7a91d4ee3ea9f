/*
 * Selected equipment states; Empty is value 0, so unset selections read Empty.
 */
namespace Assets.Scripts.UI {
	public enum SelectedEquipmentState {
		Empty,
		Bad,
		Good
	}
}
