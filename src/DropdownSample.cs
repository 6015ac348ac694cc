using UnityEngine;
using TMPro;
using UnityEngine.UI;



	/// <summary>
	/// Simple example that shows the values selected in two dropdowns.
	/// </summary>
public class DropdownSample : MonoBehaviour
{

	[SerializeField] private TextMeshProUGUI text;
	[SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
	[SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

	public void OnButtonClick()
	{
		// The placeholder dropdown reports -1 until something is picked. Only that dropdown is
		// checked.
		text.text = dropdownWithPlaceholder.value > -1
			? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
			: "Error: Please make a selection";
	}
}
