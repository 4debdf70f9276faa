/*
 * Connects input to the ship at Start: swipes move the ship, a click shoots, and the press state
 * sets the ship's rebuilding flag, so holding rebuilds and releasing cancels.
 */
using UnityEngine;

public class TunnelShipController : MonoBehaviour {

    /// <summary>
    /// Read-only mirror of the ship's crash state.
    /// </summary>
    public bool hasCrashed
    {
        get
        {
            return ship.hasCrashed;
        }
        
    }
    
    public TunnelShip ship;
    public TunnelInputController inputController;
    public TunnelShipMovement movment;
    
    public bool finished = false;
	// Use this for initialization
	void Start () 
    {
        this.inputController.OnSwipeUp     = this.movment.Up;
        this.inputController.OnSwipeDown   = this.movment.Down;
        this.inputController.OnSwipeRight  = this.movment.Right;
        this.inputController.OnSwipeLeft   = this.movment.Left;
        this.inputController.OnClick       = this.ship.Shoot;
        this.inputController.OnPressed     = this.Pressed;
	}
    
    void Pressed(bool pressed)
    {
        this.ship.rebuilding = pressed;
    }
}
