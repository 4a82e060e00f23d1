/*
 * Defines the shared base for edit-mode input handlers: an active flag changed by Activate and
 * Deactivate, abstract hooks for Escape, mouse press, move and right click, and an optional
 * mouse-up hook. Two simple handlers are also defined: one that ignores all input, and an in-game
 * one that selects the train under the cursor on click.
 */
using UnityEngine;

abstract class EditModeHandler
{
    protected internal GameRoot mGameRoot;
    /// <summary>
    /// Read through IsActive; a parent handler uses it to detect that a nested handler ended
    /// itself.
    /// </summary>
    bool              mActive;

    internal abstract void HandleEscape();

    internal abstract void HandleMouseDown();
    internal abstract void HandleMouseMove();

    internal abstract void HandleRightMouseClick();

    internal EditModeHandler(GameRoot gameRoot)
    {
        mGameRoot = gameRoot;
    }

    /// <summary>
    /// Overrides call this base method so IsActive stays correct.
    /// </summary>
    internal virtual void Activate()
    {
        mActive = true;
    }

    internal virtual void Deactivate()
    {
        mActive = false;
    }

    internal bool IsActive()
    {
        return mActive;
    }

    /// <summary>
    /// Virtual with an empty body, so only handlers that act on release override it.
    /// </summary>
    internal virtual void HandleMouseUp()
    {
    }
}

class EditModeHandlerDefault : EditModeHandler
{
    internal EditModeHandlerDefault(GameRoot gameRoot) : base(gameRoot)
    {
    }

    internal override void HandleEscape()
    {
    }

    internal override void HandleMouseDown()
    {
    }

    internal override void HandleMouseMove()
    {
    }

    internal override void HandleRightMouseClick()
    {
    }
}

class EditModeHandlerInGame : EditModeHandler
{
    internal EditModeHandlerInGame(GameRoot gameRoot) : base(gameRoot)
    {
    }

    internal override void HandleEscape()
    {
    }

    internal override void HandleMouseDown()
    {
        Train train;
        Train.Wagon wagon;
        // A click on a wagon selects its train and shows its statistics; a click elsewhere hides
        // the statistics and clears the selection.
        if (mGameRoot.GetTrainWagonUnderCursor(out train, out wagon))
        {
            Game.mTrainManager.SelectedTrain = train;
            mGameRoot.ShowTrainStatistics();
        }
        else
        {
            mGameRoot.HideTrainStatistics();
            Game.mTrainManager.SelectedTrain = null;
        }
    }

    internal override void HandleMouseMove()
    {
    }

    internal override void HandleRightMouseClick()
    {
    }
}
