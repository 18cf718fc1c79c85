/*
 * Shows one shop entry: SetAmount keeps the quantity and price and writes them to two labels, so
 * amount 5 and cost 2 show as x5 and 2 $. ShopManager wires the public button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class ShopItem : MonoBehaviour
{
    [SerializeField]
    private Text txt_amount;
    [SerializeField]
    private Text txt_cost;
    [SerializeField]
    public Button button;

    private int amount;
    private float cost;
    
    public void SetAmount(int amount, float cost)
    {
        this.amount = amount;
        this.cost = cost;

        txt_amount.text = string.Format("x{0}", this.amount);
        txt_cost.text = string.Format("{0} $", this.cost);
    }
}
