/*
 * Static helpers that turn character data into display text using Unity rich-text tags. They cover
 * a whitespace check, a multi-line status sheet, and condition, condition-color and element
 * labels. getPartnerStatus builds on getConditionName and getElementName, and Header uses the
 * condition name and color helpers. Only static members are used, although the class derives from
 * MonoBehaviour.
 */
using System;

using UnityEngine;

public class Common : MonoBehaviour {
    // キャラクタの最大レベル
    public static int MAX_LEVEL = 99;
    /// <summary>
    /// Returns true for null, empty, or whitespace-only strings: "  \t" gives true, while " a "
    /// gives false at its first non-space character.
    /// </summary>
    public static bool IsNullOrWhiteSpace(string value)
    {
        
        // Null and empty strings skip the loop and return true.
        if(value != null && !value.Equals(string.Empty))
        {
            for (int i = 0; i < value.Length; i++)
            {
                if(!Char.IsWhiteSpace(value[i]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// キャラクタのステータスを取得する
    /// </summary>
    /// <param name="partner">キャラクタデータ</param>
    /// <returns>ステータス文字列</returns>
    public static string getPartnerStatus(CharacterModel partner)
    {
        var table = partner.getTable();
        var lovePoint = string.Empty;
        // Maps the affection level to a label; a value outside these five cases leaves the label
        // empty.
        switch (partner.getLoveType())
        {
            case CharacterModel.LOVE_TYPE.NORMAL:
                lovePoint = "普通";
                break;
            case CharacterModel.LOVE_TYPE.FRIEND:
                lovePoint = "友好";
                break;
            case CharacterModel.LOVE_TYPE.LIKE:
                lovePoint = "好意";
                break;
            case CharacterModel.LOVE_TYPE.TRUST:
                lovePoint = "信頼";
                break;
            case CharacterModel.LOVE_TYPE.LOVE:
                lovePoint = "敬愛";
                break;
        }
        var condition = getConditionName(partner);
        var item = partner.getEquippedItem();
        var atk = partner.atk.ToString();
        var def = partner.def.ToString();
        var mag = partner.mag.ToString();
        var spd = partner.spd.ToString();
        var equippedItem = string.Empty;

        if (item != null)
        {
            var itemTable = item.getTable();
            // Only the four stat items add a bonus to a stat. Any equipped item still shows its
            // name.
            switch (itemTable.type)
            {
                case (int)ItemModel.ITEM_TYPE.EQUIP_ATK:
                    // For example, atk 12 with an item point of 5 shows as "12(+5)".
                    atk = atk + "(+" + itemTable.getPoint() + ")";
                    break;
                case (int)ItemModel.ITEM_TYPE.EQUIP_DEF:
                    def = def + "(+" + itemTable.getPoint() + ")";
                    break;
                case (int)ItemModel.ITEM_TYPE.EQUIP_MAG:
                    mag = mag + "(+" + itemTable.getPoint() + ")";
                    break;
                case (int)ItemModel.ITEM_TYPE.EQUIP_SPD:
                    spd = spd + "(+" + itemTable.getPoint() + ")";
                    break;
            }
            equippedItem = itemTable.name;
        }
        else
        {
            // With no item, the equipment line shows a fixed placeholder label instead of a name.
            equippedItem = "なし";
        }
        // Line order: name, level, HP current/max, MP current/max, attack, defense, magic, speed,
        // skill name, equipped item, type name, element, condition, affection, then the experience
        // left to the next level.
        return partner.demiName + "\n" + partner.level + "\n" + partner.hp + " / " + partner.maxHp + "\n" + partner.mp + " / " + partner.maxMp + "\n"
            + atk + "\n" + def + "\n" + mag + "\n" + spd + "\n" + partner.getTable().skill.name + "\n"+ equippedItem + "\n" +
            CharacterModel.getTypeName(table.type) + "\n" + getElementName(table.element) + "\n" + condition + "\n" + lovePoint + "\nあと"+ partner.nextLevelExp;
    }

    public static string getConditionName(CharacterModel chara)
    {
        // A set trip end time means the character is away, and this overrides its condition;
        // isRestTrip picks which of the two away labels is shown.
        if (chara.tripEndTime != null)
        {
            if (chara.isRestTrip)
            {
                return "治療中";
            }
            return "遠征中";
        }

        switch (chara.getConditionType())
        {
            case CharacterModel.CONDITION_TYPE.GOOD:
            // default shares GOOD's label, so an unlisted condition value reads as the top
            // condition.
            default:
                return "絶好調";
            case CharacterModel.CONDITION_TYPE.NORMAL:
                return "元気";
            case CharacterModel.CONDITION_TYPE.HUNGRY:
                return "少し空腹";
            case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                return "空腹";
            case CharacterModel.CONDITION_TYPE.INJURY:
                return "負傷";
        }
    }

    /// <summary>
    /// Uses the same case mapping as getConditionName but returns a short hex color, and it ignores
    /// trips; Header calls it only when no trip is set.
    /// </summary>
    public static string getConditionColorHex(CharacterModel chara)
    {
        switch(chara.getConditionType())
        {
            case CharacterModel.CONDITION_TYPE.GOOD:
            default:
                return "#00d";
            case CharacterModel.CONDITION_TYPE.NORMAL:
                return "#065";
            case CharacterModel.CONDITION_TYPE.HUNGRY:
                return "#772";
            case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                return "#f62";
            case CharacterModel.CONDITION_TYPE.INJURY:
                return "#f20";
        }
    }

    /// <summary>
    /// 属性の名称取得
    /// </summary>
    /// <param name="element">属性</param>
    /// <returns>属性の文字列</returns>
    public static string getElementName(int element)
    {
        // Each element id from 0 to 6 gets a label wrapped in a color tag; any other id returns an
        // empty string, leaving that status line blank.
        switch (element)
        {
            case 0:
                return "<color=#000>無属性</color>";

            case 1:
                return "<color=#F00>炎属性</color>";

            case 2:
                return "<color=#00F>氷属性</color>";

            case 3:
                return "<color=#3B0>風属性</color>";

            case 4:
                return "<color=#860>雷属性</color>";

            case 5:
                return "<color=#90F>闇属性</color>";

            case 6:
                return "<color=#0BF>聖属性</color>";

            default:
                return string.Empty;
        }
    }
}
