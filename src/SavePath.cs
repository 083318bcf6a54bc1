/*
 * Binds a save-name text field. It shows a localized default name on Start, and when given a file,
 * it stores the file and shows its name without the extension.
 */
using UnityEngine;
using TMPro;
using System.IO;
using Controller;
using Utils;

public class SavePath : MonoBehaviour
{
    public string FileName => _inputField.text;
    public FileInfo FileInfo => _fileInfo;
    private TMP_InputField _inputField;
    private FileInfo _fileInfo;

    private void Awake()
    {
        _inputField = GetComponent<TMP_InputField>();
    }

    private void Start()
    {
        _inputField.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.SaveNames.NewSave", false);
    }

    public void SetPath(FileInfo fileInfo)
    {
        _fileInfo = fileInfo;
        string fileName = _fileInfo.Name; //Eg. TESTNAME.json
        var dotJson = 5; //Remove last 5 chars
        // A name shorter than five characters makes Remove throw. Calling this before Start lets
        // Start overwrite the text.
        fileName = fileName.Remove(fileName.Length - dotJson);
        _inputField.text = fileName;
    }
}
