/*
 * Pops a damage string up one character at a time across five Text slots, then fades it out and
 * returns the object to PrefabManager. start splits the string into characters, places them in
 * slots around Word3 and picks an ANIME state from the length. Update reveals the slots in order
 * at 0.03-second steps and bounces each revealed slot through wordAnime. It then moves through
 * SLEEP, FADEOUT and END. The per-slot WORD_ANIME fields and animeStatus are shared by Update and
 * wordAnime, which switches to SLEEP once every slot reaches END.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupDamageText : MonoBehaviour {
    public Text Word1;
    public Text Word2;
    public Text Word3;
    public Text Word4;
    public Text Word5;

    /// <summary>
    /// Characters waiting to be shown; Update copies each into its Text when that slot's delay has
    /// passed.
    /// </summary>
    string str1;
    string str2;
    string str3;
    string str4;
    string str5;

    /// <summary>
    /// sleepTime counts the pause before fading; each delayAnimeTime counts the wait before its
    /// slot is revealed.
    /// </summary>
    float sleepTime;
    float delayAnimeTime1;
    float delayAnimeTime2;
    float delayAnimeTime3;
    float delayAnimeTime4;
    float delayAnimeTime5;

    /// <summary>
    /// END marks an unused or finished slot; READY waits for reveal, then UP and DOWN drive the
    /// bounce.
    /// </summary>
    WORD_ANIME WordAnime1 = WORD_ANIME.END;
    WORD_ANIME WordAnime2 = WORD_ANIME.END;
    WORD_ANIME WordAnime3 = WORD_ANIME.END;
    WORD_ANIME WordAnime4 = WORD_ANIME.END;
    WORD_ANIME WordAnime5 = WORD_ANIME.END;

    /// <summary>
    /// NONE makes Update return at once; it is the state before start and after the object is
    /// released.
    /// </summary>
    POPUP_ANIME animeStatus = POPUP_ANIME.NONE;

    private void Update()
    {
        switch (animeStatus)
        {
            case POPUP_ANIME.NONE:
                return;

            //以下アニメを入れられる数分
            case POPUP_ANIME.ANIME1:
            case POPUP_ANIME.ANIME2:
            case POPUP_ANIME.ANIME3:
            case POPUP_ANIME.ANIME4:
            case POPUP_ANIME.ANIME5:
                // The delays are chained: only one timer advances per frame, and delay 2 starts
                // counting only once delay 1 passes 0.03 s, so empty earlier slots still cost
                // their wait. At 60 fps delay 1 passes after two frames and Word1 is revealed on
                // the third, then Word2 on the fifth, and so on.
                if (delayAnimeTime1 > 0.03f)
                {
                    if (WordAnime1 == WORD_ANIME.READY)
                    {
                        Word1.text = str1;
                        WordAnime1 = WORD_ANIME.UP;
                    }
                    if (delayAnimeTime2 > 0.03f)
                    {
                        if (WordAnime2 == WORD_ANIME.READY)
                        {
                            Word2.text = str2;
                            WordAnime2 = WORD_ANIME.UP;
                        }
                        if (delayAnimeTime3 > 0.03f)
                        {
                            if (WordAnime3 == WORD_ANIME.READY)
                            {
                                Word3.text = str3;
                                WordAnime3 = WORD_ANIME.UP;
                            }
                            if (delayAnimeTime4 > 0.03f)
                            {
                                if (WordAnime4 == WORD_ANIME.READY)
                                {
                                    Word4.text = str4;
                                    WordAnime4 = WORD_ANIME.UP;
                                }
                                if (delayAnimeTime5 > 0.03f)
                                {
                                    if (WordAnime5 == WORD_ANIME.READY)
                                    {
                                        Word5.text = str5;
                                        WordAnime5 = WORD_ANIME.UP;
                                    }
                                }
                                else
                                {
                                    delayAnimeTime5 += Time.deltaTime;
                                }
                            }
                            else
                            {
                                delayAnimeTime4 += Time.deltaTime;
                            }
                        }
                        else
                        {
                            delayAnimeTime3 += Time.deltaTime;
                        }
                    }
                    else
                    {
                        delayAnimeTime2 += Time.deltaTime;
                    }
                }
                else
                {
                    delayAnimeTime1 += Time.deltaTime;
                }
                break;
            default:
                break;
        }


        // Only the slots used by the current state are animated; a slot still READY goes through
        // wordAnime unchanged until it is revealed.
        switch (animeStatus)
        {
            case POPUP_ANIME.ANIME1:
                wordAnime(Word3, ref WordAnime3);
                break;
            case POPUP_ANIME.ANIME2:
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                break;
            case POPUP_ANIME.ANIME3:
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                break;
            case POPUP_ANIME.ANIME4:
                wordAnime(Word1, ref WordAnime1);
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                break;
            case POPUP_ANIME.ANIME5:
                wordAnime(Word1, ref WordAnime1);
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                wordAnime(Word5, ref WordAnime5);
                break;

            // After every bounce has ended, the popup waits 0.3 s before fading.
            case POPUP_ANIME.SLEEP:

                sleepTime += Time.deltaTime;
                if (sleepTime > 0.3f){
                    animeStatus = POPUP_ANIME.FADEOUT;
                }
                break;
            case POPUP_ANIME.FADEOUT:
                // Alpha drops by 0.05 per frame on every slot, so from an alpha of 1 the fade
                // takes about 20 frames; all slots share the colour set in start and reach 0
                // together.
                Word1.color = new Color(Word1.color.r, Word1.color.g, Word1.color.b, Word1.color.a - 0.05f);
                Word2.color = new Color(Word2.color.r, Word2.color.g, Word2.color.b, Word2.color.a - 0.05f);
                Word3.color = new Color(Word3.color.r, Word3.color.g, Word3.color.b, Word3.color.a - 0.05f);
                Word4.color = new Color(Word4.color.r, Word4.color.g, Word4.color.b, Word4.color.a - 0.05f);
                Word5.color = new Color(Word5.color.r, Word5.color.g, Word5.color.b, Word5.color.a - 0.05f);

                
                if(Word1.color.a <= 0 )
                    if (Word2.color.a <= 0)
                        if (Word3.color.a <= 0)
                            if (Word4.color.a <= 0)
                                if (Word5.color.a <= 0)
                                {
                                    animeStatus = POPUP_ANIME.END;
                                }
                break;

            // END releases the object to PrefabManager once and parks in NONE, so Update does
            // nothing until start is called again.
            case POPUP_ANIME.END:
            default:
                PrefabManager.Instance.ReleaseGameObject(gameObject);
                animeStatus = POPUP_ANIME.NONE;
                break;
        }
    }



    /// <summary>
    /// Moves the Text 5 units per frame: up while UP until its local y is above 10, then down while
    /// DOWN until y is 0 or less. From y 0 it goes 5, 10, 15, turns, then 10, 5, 0 and ends.
    /// wordAnime refers to one of the WordAnime fields, so the END written here is seen by the
    /// all-finished check.
    /// </summary>
    private void wordAnime(Text word, ref WORD_ANIME wordAnime)
    {
        float wordY = word.transform.localPosition.y;

        if (wordAnime == WORD_ANIME.UP)
        {
            if (wordY > 10)
            {
                wordAnime = WORD_ANIME.DOWN;
            }
            else
            {
                word.transform.localPosition = new Vector2(word.transform.localPosition.x, word.transform.localPosition.y + 5);
            }
        }
        else if (wordAnime == WORD_ANIME.DOWN)
        {
            if (wordY <= 0)
            {
                wordAnime = WORD_ANIME.END;
                // The last slot to finish switches the popup to SLEEP and restarts the sleep
                // timer.
                if (WordAnime1 == WORD_ANIME.END && WordAnime2 == WORD_ANIME.END && WordAnime3 == WORD_ANIME.END && WordAnime4 == WORD_ANIME.END && WordAnime5 == WORD_ANIME.END)
                {
                    sleepTime = 0;
                    animeStatus = POPUP_ANIME.SLEEP;
                }
            }
            else
            {
                word.transform.localPosition = new Vector2(word.transform.localPosition.x, word.transform.localPosition.y - 5);
            }
        }
    }

    /// <summary>
    /// Resets the delays, clears the texts and applies the colour, whose alpha is where the fade
    /// later starts, before assigning characters. damage must have at least one character, since
    /// the shortest branch reads damage_digit[0].
    /// </summary>
    public void start(string damage, Color color)
    {
        delayAnimeTime1 = 0.0f;
        delayAnimeTime2 = 0.0f;
        delayAnimeTime3 = 0.0f;
        delayAnimeTime4 = 0.0f;
        delayAnimeTime5 = 0.0f;


        Word1.text = string.Empty;
        Word2.text = string.Empty;
        Word3.text = string.Empty;
        Word4.text = string.Empty;
        Word5.text = string.Empty;

        Word1.color = color;
        Word2.color = color;
        Word3.color = color;
        Word4.color = color;
        Word5.color = color;

        // damage_digit holds characters ones-first, so the indexes are read high to low to restore
        // reading order: for "123", str2 is "1", str3 is "2", str4 is "3" and the state is ANIME3.
        // With six or more characters only the last five are shown.
        List<string> damage_digit = slice_digit(damage);

        if (damage_digit.Count > 4)
        {
            str1 = damage_digit[4];
            str2 = damage_digit[3];
            str3 = damage_digit[2];
            str4 = damage_digit[1];
            str5 = damage_digit[0];
            WordAnime1 = WORD_ANIME.READY;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.READY;
            animeStatus = POPUP_ANIME.ANIME5;

        }
        else if (damage_digit.Count > 3)
        {
            str1 = damage_digit[3];
            str2 = damage_digit[2];
            str3 = damage_digit[1];
            str4 = damage_digit[0];
            str5 = string.Empty;
            WordAnime1 = WORD_ANIME.READY;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.END;
            animeStatus = POPUP_ANIME.ANIME4;
        }
        else if (damage_digit.Count > 2)
        {
            str1 = string.Empty;
            str2 = damage_digit[2];
            str3 = damage_digit[1];
            str4 = damage_digit[0];
            str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.END;
            animeStatus = POPUP_ANIME.ANIME3;
        }
        else if (damage_digit.Count > 1)
        {
            str1 = string.Empty;
            str2 = damage_digit[1];
            str3 = damage_digit[0];
            str4 = string.Empty;
            str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.END;
            WordAnime5 = WORD_ANIME.END;
            animeStatus = POPUP_ANIME.ANIME2;
        }
        else
        {
            str1 = string.Empty;
            str2 = string.Empty;
            str3 = damage_digit[0];
            str4 = string.Empty;
            str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.END;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.END;
            WordAnime5 = WORD_ANIME.END;
            animeStatus = POPUP_ANIME.ANIME1;
        }
    }

    /// <summary>
    /// ANIME1 to ANIME5 give how many slots are in use; SLEEP, FADEOUT and END follow in that order
    /// in Update.
    /// </summary>
    private enum POPUP_ANIME
    {
        ANIME1,
        ANIME2,
        ANIME3,
        ANIME4,
        ANIME5,
        SLEEP,
        FADEOUT,
        END,
        NONE,

    }


    private enum WORD_ANIME
    {
        READY,
        UP,
        DOWN,
        END
    };


    // 数値の桁数を返す
    private int digit_length(int num) 
    {
        // Digits are counted by dividing by 10 until nothing is left; 0 gives 1, and a negative
        // number gives 0 because the loop needs num > 0.
        if (num == 0) 
        {
            return 1;
        }

        int digit = 0;
        while (num > 0) 
        {
            num /= 10;
            digit++;
        }

        return digit;
    }

    // 数値の桁を1桁ずつリストに入れて返す
    private List<string> slice_digit(string num)
    {
        // 1の桁から順にリストに入っている
        List<string> result = new List<string>();

        // Walks the string from its last character back to its first, so "407" becomes "7", "0",
        // "4"; an empty string gives an empty list.
        for (int i = 1; i <= num.Length; i = i + 1)
        {
            result.Add(num[num.Length - i].ToString());


        }

        return result;
    }
}
