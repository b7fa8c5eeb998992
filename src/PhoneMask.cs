/*
 * Reformats a phone input as the user types, keeping at most 11 digits in the form (DD) XXXXX-XXXX
 * or (DD) XXXX-XXXX, then moves the caret to the end. Setting inputField.text fires onValueChanged
 * again, and isUpdating makes that nested call return at once.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class PhoneMask : MonoBehaviour
{
    public TMP_InputField inputField;

    private bool isUpdating = false;

    void Start()
    {
        inputField.onValueChanged.AddListener(FormatPhone);
    }

    void FormatPhone(string value)
    {
        if (isUpdating) return;

        isUpdating = true;

        // Remove tudo que não for número
        string numbers = "";

        foreach (char c in value)
        {
            if (char.IsDigit(c))
                numbers += c;
        }

        // Máximo 11 números
        if (numbers.Length > 11)
            numbers = numbers.Substring(0, 11);

        string formatted = "";

        // Começa com DDD
        if (numbers.Length > 0)
            formatted += "(";

        // DDD
        if (numbers.Length >= 1)
            formatted += numbers.Substring(0, Mathf.Min(2, numbers.Length));

        // Traced examples: "1" gives "(1"; "119" gives "(11) 9"; "1133334444" gives "(11)
        // 3333-4444"; "11987654321" gives "(11) 98765-4321"; "12345678" gives "(12) 3456-78".
        if (numbers.Length >= 3)
            formatted += ") ";

        // Número inteiro
        if (numbers.Length > 2)
        {
            // Até 5 dígitos (telefone fixo parcial)
            if (numbers.Length <= 7)
            {
                formatted += numbers.Substring(2);
            }
            else
            {
                // 5 dígitos se celular, 4 se fixo
                int split = numbers.Length == 11 ? 5 : 4;

                formatted += numbers.Substring(2, split);

                if (numbers.Length > 2 + split)
                {
                    formatted += "-";
                    formatted += numbers.Substring(2 + split);
                }
            }
        }

        inputField.text = formatted;

        StartCoroutine(SetCaretToEnd());

        isUpdating = false;
    }

    IEnumerator SetCaretToEnd()
    {
        // Waits one frame before moving the caret, then sets the caret and both selection ends to
        // the text length so that nothing is selected.
        yield return null;

        int pos = inputField.text.Length;

        inputField.caretPosition = pos;
        inputField.stringPosition = pos;
        inputField.selectionAnchorPosition = pos;
        inputField.selectionFocusPosition = pos;
    }
}
