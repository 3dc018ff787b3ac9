/*
 * Keeps a linear undo and redo history of actions. actionIndex points at the most recently applied
 * action, with -1 meaning none; entries after it have been undone and stay available for redo
 * until AddAction discards them. lastSavedActionIndex remembers where the history stood at the
 * last save, and -2 marks that point as no longer reachable. Undo, Redo and the ActionIndex setter
 * run the actions and set their Opacity, so undone entries look faded in anything bound to Stack.
 */
namespace UltraGauge.Actions
{
    public class ActionStack
    {
        private const double DoneActionOpacity = 1.0;
        private const double UndoneActionOpacity = 0.25;

        /// <summary>
        /// Stack returns this same instance, so additions and removals here raise collection change
        /// notifications for anything bound to it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Action> actions;

        private int actionIndex;
        private int lastSavedActionIndex;

        #region Constructors (1)
        public ActionStack()
        {
            actions = new System.Collections.ObjectModel.ObservableCollection<Action>();
            actionIndex = -1;
            lastSavedActionIndex = -1;
        }
        #endregion Constructors

        #region AddAction
        public void AddAction(Action action)
        {
            // The redo branch is thrown away when a new action arrives after undoing. Example:
            // five actions, actionIndex 2, saved at 4; the save point becomes -2, entries 4 and 3
            // are removed from the end, and the new action becomes entry 3 unless it merges into
            // entry 2.
            if (actionIndex != actions.Count - 1)
            {
                if (lastSavedActionIndex > actionIndex)
                {
                    // Can't undo any further once a save action has been trashed so mark it as invalid
                    lastSavedActionIndex = -2;
                }

                for (int i = actions.Count - 1; i > actionIndex; --i)
                {
                    actions.RemoveAt(i);
                }
            }

            bool aggregated = false;
            // Merging is tried only with the last entry, which after truncation is the current
            // action, and only when both have the exact same runtime type and neither blocks
            // aggregation; AggregateWith has the final say.
            if (action.SupportsAggregation &&
                actions.Count > 0 &&
                actions[actions.Count - 1].GetType() == action.GetType() &&
                action.AggregationBlocked == false &&
                actions[actions.Count - 1].AggregationBlocked == false)
            {
                aggregated = actions[actions.Count - 1].AggregateWith(action);
                // A step merged into the saved one changes it, so the saved state is gone.
                if (aggregated && lastSavedActionIndex == actions.Count - 1)
                {
                    lastSavedActionIndex = -2;
                }
            }

            if (aggregated == false)
            {
                actions.Add(action);
            }

            // Whether appended or merged, the newest entry becomes current; AddAction itself does
            // not call Do on the action.
            actionIndex = actions.Count - 1;
        }
        #endregion AddAction

        #region Undo
        public bool Undo()
        {
            if (actionIndex == -1)
            {
                return false;
            }

            // Undoes the current action and steps back one, so Redo will next run this same entry
            // from actions[actionIndex + 1].
            Action currentAction = actions[actionIndex];

            currentAction.Undo();
            currentAction.Opacity = UndoneActionOpacity;

            actionIndex--;

            return true;
        }
        #endregion Undo

        #region Redo
        public bool Redo()
        {
            if (actionIndex >= actions.Count - 1)
            {
                return false;
            }

            Action nextAction = actions[actionIndex + 1];

            nextAction.Do();
            nextAction.Opacity = DoneActionOpacity;

            actionIndex++;

            return true;
        }
        #endregion Redo

        #region Saved
        public void Saved()
        {
            // Records the current position; AddAction and CanNotUndoToSavePoint may later replace
            // it with -2.
            lastSavedActionIndex = actionIndex;
        }
        #endregion Saved

        #region Clear
        public void Clear()
        {
            actionIndex = -1;
            lastSavedActionIndex = -1;
            actions.Clear();
        }
        #endregion Clear

        #region CanNotUndoToSavePoint
        public void CanNotUndoToSavePoint()
        {
            lastSavedActionIndex = -2;
        }
        #endregion CanNotUndoToSavePoint

        #region PROPERTY ActionIndex
        public int ActionIndex
        {
            get
            {
                return actionIndex;
            }
            set
            {
                // Moves through the history one action at a time: going back undoes entries from
                // oldIndex down to value + 1, newest first; going forward does oldIndex + 1
                // through value in order. From 4 to 1 undoes 4, 3 and 2; setting the same value
                // runs nothing. value must lie between -1 and Count - 1, or the indexer throws.
                int oldIndex = actionIndex;
                actionIndex = value;

                if (actionIndex < oldIndex)
                {
                    for (int i = oldIndex; i > actionIndex; --i)
                    {
                        Action currentAction = actions[i];

                        currentAction.Undo();
                        currentAction.Opacity = UndoneActionOpacity;
                    }
                }
                else
                {
                    for (int i = oldIndex + 1; i <= actionIndex; ++i)
                    {
                        Action currentAction = actions[i];

                        currentAction.Do();
                        currentAction.Opacity = DoneActionOpacity;
                    }
                }
            }
        }
        #endregion PROPERTY ActionIndex

        #region PROPERTY LastSaveActionIndex
        public int LastSaveActionIndex
        {
            get
            {
                return lastSavedActionIndex;
            }
            set
            {
                lastSavedActionIndex = value;
            }
        }
        #endregion PROPERTY LastSaveActionIndex

        #region PROPERTY LastAction
        public Action LastAction
        {
            get
            {
                if (actionIndex >= 0)
                {
                    return actions[actionIndex];
                }

                return null;
            }
        }
        #endregion PROPERTY LastAction

        #region PROPERTY NextAction
        public Action NextAction
        {
            get
            {
                if (actionIndex + 1 < actions.Count)
                {
                    return actions[actionIndex + 1];
                }

                return null;
            }
        }
        #endregion PROPERTY NextAction

        #region PROPERTY CanUndo
        public bool CanUndo
        {
            get
            {
                return (actionIndex != -1);
            }
        }
        #endregion PROPERTY CanUndo

        #region PROPERTY CanRedo
        public bool CanRedo
        {
            get
            {
                // On an empty stack both sides are -1, so nothing can be redone.
                return (actionIndex != actions.Count - 1);
            }
        }
        #endregion PROPERTY CanRedo

        #region PROPERTY Stack
        public System.Collections.ObjectModel.ObservableCollection<Action> Stack
        {
            get
            {
                return actions;
            }
        }
        #endregion PROPERTY Stack
    }
}
