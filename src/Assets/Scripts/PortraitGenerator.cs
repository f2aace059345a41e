/*
 * Edits a layered portrait through five indexes. Slots 0 to 3 each choose a sprite from their
 * spritesParts entry, and slot 4 chooses a backgroundColors entry. Awake seeds every slot from
 * value2 of the matching part, so spritesParts needs at least five entries. GoLeft and GoRight
 * step a slot with wrap-around, and UpdateLook then reapplies every layer. CopyToClipboard exports
 * the selection as JSON, and Escape quits the application.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class PortraitGenerator : MonoBehaviour
{

  [SerializeField]
   private Image[] portraitImages;
    [SerializeField]
    private Color[] backgroundColors;
    
       
    private Data data = new Data();
    
    [SerializeField]
    private Set2<Sprite[],int>[] spritesParts;
    

    public class Data
    {
        public int[] indexes = new int[5];
    }
    

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
    void Awake()
    {
        for (int i = 0; i < data.indexes.Length; i++)
        {
            // Slot 4 is seeded here too, but its value indexes backgroundColors, not a sprite
            // array.
            data.indexes[i] = spritesParts[i].value2;
        } 
        
        UpdateLook();
    }

    public void CopyToClipboard() {
        // JsonUtility writes the public indexes array, giving output such as
        // {"indexes":[0,2,1,0,3]}.
        GUIUtility.systemCopyBuffer = JsonUtility.ToJson(data); 
    }

    public void ToggleSize(bool isHalfSize) {
        this.transform.localScale = Vector3.one * (isHalfSize ? 0.5f : 1f); 
    }
   
    public void GoLeft(int index)
    {
        data.indexes[index]--;
        int arrayLength = index == 4? backgroundColors.Length :  spritesParts[index].value1.Length;
        // Adding the length before the modulo keeps the result non-negative, because C# % keeps
        // the dividend's sign. For example, with length 3, index 0 becomes -1, and (3 + -1) % 3 =
        // 2.
        data.indexes[index] = (arrayLength + data.indexes[index]) % arrayLength;
        UpdateLook();
    }
    
    public void GoRight(int index)
    {
        data.indexes[index]++;
        int arrayLength = index == 4? backgroundColors.Length :  spritesParts[index].value1.Length;
        data.indexes[index] = (arrayLength + data.indexes[index]) % arrayLength;
        UpdateLook();
    }

    private void UpdateLook()
    {
        for (int i = 0; i < data.indexes.Length; i++)
        {
            // The background layer only changes color and never gets a sprite.
            if(i == 4) portraitImages[4].color = backgroundColors[data.indexes[4]];
            else
            {
                if (i == 1)
                {
                    // Layers 1 and 2 shift left when slot 0 is choice 1: layer 1 moves to -10
                    // instead of 0, and layer 2 to -20 instead of -8. Their y position is kept.
                    portraitImages[i].GetComponent<RectTransform>().anchoredPosition = 
                        new Vector2(data.indexes[0] == 1 ? -10 : 0, portraitImages[i].GetComponent<RectTransform>().anchoredPosition.y);
                   
                }
                if (i == 2)
                {
                    portraitImages[i].GetComponent<RectTransform>().anchoredPosition = 
                        new Vector2(data.indexes[0] == 1 ? -20 : -8, portraitImages[i].GetComponent<RectTransform>().anchoredPosition.y);
                   
                }
                
                var sprite = spritesParts[i].value1[data.indexes[i]];
                // A null entry disables the image, which lets a sprite array include an "empty"
                // option for that layer.
                portraitImages[i].enabled = sprite != null;
                portraitImages[i].sprite = sprite;

            }
        }
    }

}
