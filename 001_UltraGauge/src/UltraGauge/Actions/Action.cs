/*
 * Base class for undoable actions: each subclass supplies Do, Undo and a Tag string. A subclass
 * can support aggregation by overriding SupportsAggregation and AggregateWith. Setting Opacity
 * raises PropertyChanged so bound views update.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace UltraGauge.Actions {
    public abstract class Action : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool blockAggregation = false;
        protected double opacity = 1.0;

        public Action() { }

        public abstract void Do();

        public abstract void Undo();

        protected void OnPropertyChanged(String name) {
            // Copying the delegate to a local first means a subscriber that leaves between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// This throws unless it is overridden, so callers check SupportsAggregation first; that
        /// property is false by default.
        /// </summary>
        public virtual bool AggregateWith(Action action) {
            throw new NotSupportedException();
        }

        public void BlockAggregation() {
            blockAggregation = true;
        }

        public double Opacity {
            get { return opacity; }
            set {
                opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        public virtual bool SupportsAggregation {
            get {
                return false;
            }
        }

        public bool AggregationBlocked {
            get {
                return blockAggregation;
            }
        }

        public abstract String Tag { get; }
    }
}
