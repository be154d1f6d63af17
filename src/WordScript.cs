/*
 * Reveals a hidden word in the child Text elements, one letter at a time or all at once. As
 * letters appear, it hides the child images named CoinIcon that match them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WordScript : MonoBehaviour
{
    public string word;
    public bool guessed;

    void Start()
    {
    }

    void Update()
    {
    }

    public void ShowWord()
    {
        // Expects at least one child Text per letter, matched by order.
        Text[] letters = GetComponentsInChildren<Text>();
        for (int q = 0; q < word.Length; q++)
        {
            letters[q].text = word[q].ToString();
        }

        // Passing true includes inactive images, so coins that are already hidden keep their index
        // positions.
        GameObject[] coins = GetComponentsInChildren<Image>(true).Where(c => c.name == "CoinIcon").Select(c=> c.gameObject).ToArray();
        for(int w=0;w<coins.Length;w++){
            coins[w].SetActive(false);
        }
        guessed = true;
    }

    public void ShowLetter(int letterIndex)
    {
        Text[] letters = GetComponentsInChildren<Text>();
        letters[letterIndex].text = word[letterIndex].ToString();

        GameObject[] coins = GetComponentsInChildren<Image>(true).Where(c => c.name == "CoinIcon").Select(c=> c.gameObject).ToArray();
        if(letterIndex < coins.Length){
            coins[letterIndex].SetActive(false);
        }
    }

    public void ShowCoin(int letterIndex)
    {
        // Coins that are already inactive are included, so a hidden coin can be shown again by its
        // letter index.
        GameObject[] coins = GetComponentsInChildren<Image>(true).Where(c => c.name == "CoinIcon").Select(c=> c.gameObject).ToArray();
        
        coins[letterIndex].SetActive(true);
    }
}
