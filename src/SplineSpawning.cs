/*
 * Places monorail pylons on left click. In focused frames, a left press casts a ray from the mouse
 * through this object's camera, and a hit spawns the pylon prefab at that point. The new pylon is
 * connected to each pylon GetPylonsInRange returns, recorded in _pylons and given a short bounce.
 */
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using UnityEngine;
using View.Buildings;
using UnityEngine.InputSystem;
using Utils;

public class SplineSpawning : MonoBehaviour
{
    [SerializeField] private GameObject _pylon;
    [SerializeField] private float PylonSeekDistance = 3f;

    private Camera _camera;
    private List<ViewMonorailPylon> _pylons;

    private void Awake()
    {
        // The script must sit on an object with a Camera, since every ray is cast from it.
        _camera = GetComponent<Camera>();
        _pylons = new List<ViewMonorailPylon>();
    }

    private void Update()
    {
        if (!Application.isFocused)
            return;

        var actions = Utils.MonoSingleton<View.Handlers.ControlsHandler>.Instance.inputActions.UI;
        if (actions.LeftButton.WasPressedThisFrame())
        {
            var ray = _camera.ScreenPointToRay(Utils.MonoSingleton<View.Handlers.ControlsHandler>.Instance.GetMousePosition());
            if (Physics.Raycast(ray, out var hit))
            {
                SpawnPylon(hit.point);
            }
        }
    }

    private ViewMonorailPylon[] GetPylonsInRange(ViewMonorailPylon pylon, float range)
    {
        var pylons = new List<ViewMonorailPylon>();

        return pylons.ToArray();
    }

    private void SpawnPylon(Vector3 position)
    {
        // The prefab must carry a ViewMonorailPylon component, or newPylon is null.
        var newPylon = Instantiate(_pylon, position, Quaternion.identity).GetComponent<ViewMonorailPylon>();

        var pylons = GetPylonsInRange(newPylon, PylonSeekDistance);
        foreach (var otherPylon in pylons)
        {
            newPylon.AddConnection(otherPylon);
        }

        _pylons.Add(newPylon);

        JigglePylon(newPylon);
    }

    private void DeletePylon(ViewMonorailPylon pylon)
    {
        if (_pylons.Contains(pylon))
        {
            _pylons.Remove(pylon);
        }

        pylon.RemoveAllConnections();

        pylon.gameObject.SmartDestroy();
    }

    private void JigglePylon(ViewMonorailPylon pylon)
    {
        var originalPosition = pylon.transform.position;
        pylon.transform.position += Vector3.up * 0.3f;
        // The pylon jumps 0.3 up and springs back elastically over 0.35 seconds, so one at y = 2
        // starts at 2.3 and settles at 2, while its scale springs from 1.25 back to 1.
        pylon.transform.DOMoveY(originalPosition.y, 0.35f).SetEase(Ease.OutElastic);

        pylon.transform.localScale = 1.25f * Vector3.one;
        pylon.transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutElastic);
    }
}
