using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using UnityEngine.UI;

public class TestingHpUI : MonoBehaviour
{
    [SerializeField]
    private Text guiText;

    private Unit[] units;

    // Start is called before the first frame update
    void Start()
    {
        // Units are gathered once, so units spawned later are not listed.
        units = FindObjectsOfType<Unit>();
    }

    // Update is called once per frame
    void Update()
    {
        // Rebuilt every frame, one "name HP value" line per unit.
        string text = "";

        for (var i = 0; i < units.Length; i++)
        {
            text += $"{units[i].name} HP {units[i].GetHealthPoints()}" + "\n";
        }
        guiText.text = text;
    }
}
