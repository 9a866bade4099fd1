/*
 * Holds the title text reference for one practice list cell.
 */
using UnityEngine;
using UnityEngine.UI;
                              
public class PracticeCellItem : MonoBehaviour
{
    public Text titleText;
}
