/*
 * Fills a cut-in display: the given texture goes to the serialized texture widget and the text to
 * the name label.
 */
using UnityEngine;

namespace Garberex.Battle.Effect {
public class BattleCutin : MonoBehaviour {
    [SerializeField]
    private UITexture cutinUiTexture;

    [SerializeField]
    private UILabel labelName;

    public void setTextureAndText(Texture texture, string text) {
        cutinUiTexture.mainTexture = texture;
        labelName.text = text;
    }
}
}
