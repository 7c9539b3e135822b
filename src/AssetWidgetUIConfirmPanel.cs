/*
 * Dialog that shows a pack's name, price and notes; callers wire confirmButton themselves before
 * showing it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssetWidgetUIConfirmPanel : MonoBehaviour
{
    public Text packName;
    public Text price;
    public Text notes;
    public Button confirmButton;

    public void Init(string name, string notes, string price)
    {
        this.packName.text = name;
        this.price.text = price;
        this.notes.text = notes;
    }
}
