/*
 * Turns user actions and endpoint events into a prompt outcome. The Cancel and OK commands set
 * Status to Canceled or Success and, when given a Window, close it with the matching DialogResult;
 * OK is disabled while ValidatingInput is true. As an event observer, it maps endpoint state
 * events to Status and unsubscribes on completion or error. Subclasses can send a status response
 * to an endpoint off the calling thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using IXVEVO.Models.Core;
using IXVEVO.Models.Observe;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Commands;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.EndPoints.Events;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// Base class for use with view model types which take responses or info from the user
    /// </summary>
    public class UserPromptViewModelBase : UserPromptDataContext, IHPObserver<IEvent>
    {
        public UserPromptViewModelBase()
        {
            CancelCommand = new LiteDelegateCommand(OnCancelCommand);
            // OK gets a can-execute predicate so the base setters' RaiseCanExecuteChanged calls
            // re-evaluate it.
            OkCommand = new LiteDelegateCommand(OnOkCommand, CanExecuteOkCommand);
        }

        #region IHPObserver implementation
        public void OnCompleted(IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(observable, nameof(observable));
            // Unsubscribing here stops further deliveries from a finished source.
            observable.Unsubscribe(this);
        }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(observable, nameof(observable));
            observable.Unsubscribe(this);
        }

        public virtual void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(value, nameof(value));
            Validator.ThrowIfNull(observable, nameof(observable));
            // Events that are not endpoint state events leave Status unchanged.
            EndPointStateEvent endPointStateEvent = value as EndPointStateEvent;
            if (endPointStateEvent != null)
            {
                EndPointState state = endPointStateEvent.State;
                switch (state)
                {
                    // Initialized and Error both map to Error, Closed maps to Success, and any
                    // other state resets Status to Unknown.
                    case EndPointState.Initialized:
                    case EndPointState.Error:
                        Status = UserPromptStatus.Error;
                        return;
                    case EndPointState.Closed:
                        Status = UserPromptStatus.Success;
                        return;
                    default:
                        Status = UserPromptStatus.Unknown;
                        return;
                }
            }
        }
        #endregion
        #region Private and Protected Members
        protected virtual void OnCancelCommand(object o)
        {
            Status = UserPromptStatus.Canceled;
            // A parameter that is not a Window, such as null, only updates Status and closes
            // nothing.
            Window window = o as Window;
            if (window != null)
            {
                // A false DialogResult lets the code that showed the dialog see a cancel.
                window.DialogResult = false;
                window.Close();
            }
        }

        protected virtual void OnOkCommand(object o)
        {
            Status = UserPromptStatus.Success;

            Window window = o as Window;
            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }

        protected virtual bool CanExecuteOkCommand(object o)
        {
            // The parameter is unused; enablement depends only on ValidatingInput.
            Validator.UnreferencedParameter(o);
            return !ValidatingInput;
        }
        protected virtual async Task<bool> SendEndPointXmlResponse(IEndPoint<IEvent> endPoint, string statusXml)
        {
            Validator.ThrowIfNull(endPoint, nameof(endPoint));
            bool result = false;
            // The endpoint call runs on a thread-pool thread so the caller's thread is not
            // blocked; the lambda stores the call's return value, which is read after the await.
            await Task.Run(() => result = endPoint.SetEndPointStatusResponseXml(statusXml));
            return result;
        }
        #endregion
    }
}
