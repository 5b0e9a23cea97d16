/*
 * Exposes the Camera on this object, looked up on first access and cached. It also shakes this
 * object's transform through DOTween, either from explicit values or from serialized presets
 * chosen by ShakeType.
 */
using UnityEngine;
using DG.Tweening;

namespace QuavoNor
{
  public class GameCamera : SingletonBaseBehaviour<GameCamera>
  {
    public Camera gameCamera
    {
      get
      {
        if(null == _gameCamera)
        {
          _gameCamera = GetComponent<Camera>();
        }
        return _gameCamera;
      }
      private set
      {
        _gameCamera = value;
      }
    }
    private Camera _gameCamera;

    [SerializeField]
    private ShakeParam[] shakePreset;

    [System.Serializable]
    private class ShakeParam
    {
      public ShakeType Type = ShakeType.BossDead;
      public float Time;
      public float Strength;
      public int Vibrato;
      public float Delay;
    }

    public override void OnAwake()
    {
    }

    public override void OnStart()
    {
    }

    public override void OnUpdate()
    {
    }

    public void Shake(float time, float strength, int vibrato, float delay = 0)
    {
      transform.DOShakePosition(time, strength, vibrato).SetDelay(delay);
    }

    /// <summary>
    /// Plays every preset whose Type matches, so several entries with one type run together; when
    /// none matches, nothing happens.
    /// </summary>
    public void Shake(ShakeType type)
    {
      for(int i = 0; i < shakePreset.Length; ++i)
      {
        ShakeParam p = shakePreset[i];
        if(p.Type != type) { continue; }

        Shake(p.Time, p.Strength, p.Vibrato, p.Delay);
      }
    }
  }
}
