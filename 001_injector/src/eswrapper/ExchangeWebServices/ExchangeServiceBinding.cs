namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;
using System.Web.Services;

/// <remarks/>
public partial class ExchangeServiceBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <remarks/>
    public event GetPasswordExpirationDateCompletedEventHandler GetPasswordExpirationDateCompleted {
        // This accessor adds a handler without taking a lock. It reads the backing field, builds a
        // new delegate list from that snapshot, and publishes it only if the field still holds the
        // snapshot. If another thread changed the field in between, it retries on the newer value.
        add {
            // The field is read once, before the loop. After that, each pass gets the current
            // value from the result of CompareExchange, so the field is not read again directly.
            GetPasswordExpirationDateCompletedEventHandler GetPasswordExpirationDateCompletedLocal = cj;
            GetPasswordExpirationDateCompletedEventHandler Holder;
            do {
                // Holder is the snapshot that this pass expects to find in the field. NewValue is
                // built from Holder only, so a successful swap never loses a handler that another
                // thread added first.
                Holder = GetPasswordExpirationDateCompletedLocal;
                // Delegates are immutable, so Combine returns a new list and leaves Holder
                // untouched. Code that invokes the field therefore sees either the old list or the
                // new one, never a half-built list. A null value makes Combine return Holder, so
                // the swap stores the same list. A null Holder makes Combine return value alone.
                // Adding the same handler twice puts it in the list twice, and it then runs twice.
                GetPasswordExpirationDateCompletedEventHandler NewValue = ((GetPasswordExpirationDateCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // CompareExchange always returns what the field held at the moment of the call. It
                // writes NewValue only if that value was Holder. For example, the field holds A
                // and this thread wants to add C. Another thread stores A+B first, so the call
                // returns A+B and writes nothing. The next pass combines A+B with C and succeeds.
                GetPasswordExpirationDateCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cj, NewValue, Holder);
            }
            while ((object)GetPasswordExpirationDateCompletedLocal != (object)Holder);
        }
        // This accessor removes a handler with the same retry loop as add, so a concurrent add or
        // remove on this event is never undone.
        remove {
            GetPasswordExpirationDateCompletedEventHandler GetPasswordExpirationDateCompletedLocal = cj;
            GetPasswordExpirationDateCompletedEventHandler Holder;
            do {
                Holder = GetPasswordExpirationDateCompletedLocal;
                // Remove takes out the last occurrence of value's invocation list. For example,
                // removing B from A+B+B leaves A+B. If value is absent or null, Remove returns
                // Holder unchanged and the swap succeeds at once. Removing the only handler leaves
                // null, which is the same state as having no subscribers.
                GetPasswordExpirationDateCompletedEventHandler NewValue = ((GetPasswordExpirationDateCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                // The swap succeeds only if the field still equals this pass's snapshot. Otherwise
                // the returned value becomes the next snapshot, and the removal is done again
                // against the current list.
                GetPasswordExpirationDateCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cj, NewValue, Holder);
            }
            while ((object)GetPasswordExpirationDateCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetSearchableMailboxesCompletedEventHandler GetSearchableMailboxesCompleted {
        // This uses the same lock-free add as GetPasswordExpirationDateCompleted, but on field ck.
        // Each event must use its own field in both accessors. If add and remove pointed at
        // different fields, handlers could not be removed.
        add {
            GetSearchableMailboxesCompletedEventHandler GetSearchableMailboxesCompletedLocal = ck;
            GetSearchableMailboxesCompletedEventHandler Holder;
            do {
                Holder = GetSearchableMailboxesCompletedLocal;
                // Combine appends value after the handlers already in Holder, so handlers run in
                // the order they were subscribed.
                GetSearchableMailboxesCompletedEventHandler NewValue = ((GetSearchableMailboxesCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // This write happens only when ck still equals Holder. The ref argument must be
                // the same field that was read on the line above.
                GetSearchableMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref ck, NewValue, Holder);
            }
            while ((object)GetSearchableMailboxesCompletedLocal != (object)Holder);
        }
        // The remove accessor pairs with the add above, and both operate only on ck.
        remove {
            GetSearchableMailboxesCompletedEventHandler GetSearchableMailboxesCompletedLocal = ck;
            GetSearchableMailboxesCompletedEventHandler Holder;
            do {
                Holder = GetSearchableMailboxesCompletedLocal;
                // Delegate.Remove finds handlers by equality of target and method, not by
                // reference identity. A new delegate created from the same instance method on the
                // same object therefore removes the earlier subscription.
                GetSearchableMailboxesCompletedEventHandler NewValue = ((GetSearchableMailboxesCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetSearchableMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref ck, NewValue, Holder);
            }
            while ((object)GetSearchableMailboxesCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event SearchMailboxesCompletedEventHandler SearchMailboxesCompleted {
        // The loop condition casts both sides to object so that it compares references. The
        // delegate equality operator compares invocation lists by their contents, and a list with
        // equal contents that another thread stored could otherwise end the loop without this
        // pass's write.
        add {
            SearchMailboxesCompletedEventHandler SearchMailboxesCompletedLocal = cl;
            SearchMailboxesCompletedEventHandler Holder;
            do {
                Holder = SearchMailboxesCompletedLocal;
                // If value is already subscribed, Combine still appends it again. Each add needs a
                // matching remove before the handler stops running.
                SearchMailboxesCompletedEventHandler NewValue = ((SearchMailboxesCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // The loop ends only when this call returns exactly Holder, which proves NewValue
                // was written to cl.
                SearchMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cl, NewValue, Holder);
            }
            while ((object)SearchMailboxesCompletedLocal != (object)Holder);
        }
        // Removal on cl runs the same retry loop. Concurrent adds made between the read and the
        // swap are kept, because the next pass starts from the newer list.
        remove {
            SearchMailboxesCompletedEventHandler SearchMailboxesCompletedLocal = cl;
            SearchMailboxesCompletedEventHandler Holder;
            do {
                Holder = SearchMailboxesCompletedLocal;
                SearchMailboxesCompletedEventHandler NewValue = ((SearchMailboxesCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                SearchMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cl, NewValue, Holder);
            }
            while ((object)SearchMailboxesCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetDiscoverySearchConfigurationCompletedEventHandler GetDiscoverySearchConfigurationCompleted {
        // This event is backed by field cm. Its add and remove accessors must both name cm.
        add {
            GetDiscoverySearchConfigurationCompletedEventHandler GetDiscoverySearchConfigurationCompletedLocal = cm;
            GetDiscoverySearchConfigurationCompletedEventHandler Holder;
            do {
                Holder = GetDiscoverySearchConfigurationCompletedLocal;
                GetDiscoverySearchConfigurationCompletedEventHandler NewValue = ((GetDiscoverySearchConfigurationCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // A failed swap makes no change to cm, so another pass of the loop does not
                // duplicate the handler.
                GetDiscoverySearchConfigurationCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cm, NewValue, Holder);
            }
            while ((object)GetDiscoverySearchConfigurationCompletedLocal != (object)Holder);
        }
        // When several threads remove handlers at once, each removal retries until it succeeds.
        // Every matching handler that was requested is removed exactly once.
        remove {
            GetDiscoverySearchConfigurationCompletedEventHandler GetDiscoverySearchConfigurationCompletedLocal = cm;
            GetDiscoverySearchConfigurationCompletedEventHandler Holder;
            do {
                Holder = GetDiscoverySearchConfigurationCompletedLocal;
                GetDiscoverySearchConfigurationCompletedEventHandler NewValue = ((GetDiscoverySearchConfigurationCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetDiscoverySearchConfigurationCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cm, NewValue, Holder);
            }
            while ((object)GetDiscoverySearchConfigurationCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetHoldOnMailboxesCompletedEventHandler GetHoldOnMailboxesCompleted {
        // This event is backed by field cn and uses the same compare-and-swap add.
        add {
            GetHoldOnMailboxesCompletedEventHandler GetHoldOnMailboxesCompletedLocal = cn;
            GetHoldOnMailboxesCompletedEventHandler Holder;
            do {
                Holder = GetHoldOnMailboxesCompletedLocal;
                GetHoldOnMailboxesCompletedEventHandler NewValue = ((GetHoldOnMailboxesCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // The loop has no retry limit. It ends as soon as no other thread changes cn
                // between the snapshot and the swap.
                GetHoldOnMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cn, NewValue, Holder);
            }
            while ((object)GetHoldOnMailboxesCompletedLocal != (object)Holder);
        }
        // The remove on cn mirrors the add. An unmatched remove leaves cn as it was.
        remove {
            GetHoldOnMailboxesCompletedEventHandler GetHoldOnMailboxesCompletedLocal = cn;
            GetHoldOnMailboxesCompletedEventHandler Holder;
            do {
                Holder = GetHoldOnMailboxesCompletedLocal;
                GetHoldOnMailboxesCompletedEventHandler NewValue = ((GetHoldOnMailboxesCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetHoldOnMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cn, NewValue, Holder);
            }
            while ((object)GetHoldOnMailboxesCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event SetHoldOnMailboxesCompletedEventHandler SetHoldOnMailboxesCompleted {
        // This event is backed by field co.
        add {
            SetHoldOnMailboxesCompletedEventHandler SetHoldOnMailboxesCompletedLocal = co;
            SetHoldOnMailboxesCompletedEventHandler Holder;
            do {
                Holder = SetHoldOnMailboxesCompletedLocal;
                // If a null handler is added, Combine returns Holder, and the swap stores the list
                // that is already there.
                SetHoldOnMailboxesCompletedEventHandler NewValue = ((SetHoldOnMailboxesCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                SetHoldOnMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref co, NewValue, Holder);
            }
            while ((object)SetHoldOnMailboxesCompletedLocal != (object)Holder);
        }
        // The remove on co uses the same loop as the other events.
        remove {
            SetHoldOnMailboxesCompletedEventHandler SetHoldOnMailboxesCompletedLocal = co;
            SetHoldOnMailboxesCompletedEventHandler Holder;
            do {
                Holder = SetHoldOnMailboxesCompletedLocal;
                SetHoldOnMailboxesCompletedEventHandler NewValue = ((SetHoldOnMailboxesCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                SetHoldOnMailboxesCompletedLocal = System.Threading.Interlocked.CompareExchange(ref co, NewValue, Holder);
            }
            while ((object)SetHoldOnMailboxesCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetNonIndexableItemStatisticsCompletedEventHandler GetNonIndexableItemStatisticsCompleted {
        // This event is backed by field cp.
        add {
            GetNonIndexableItemStatisticsCompletedEventHandler GetNonIndexableItemStatisticsCompletedLocal = cp;
            GetNonIndexableItemStatisticsCompletedEventHandler Holder;
            do {
                Holder = GetNonIndexableItemStatisticsCompletedLocal;
                GetNonIndexableItemStatisticsCompletedEventHandler NewValue = ((GetNonIndexableItemStatisticsCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                // Only a successful swap publishes the new list to cp, so readers never see a list
                // built from an older snapshot.
                GetNonIndexableItemStatisticsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cp, NewValue, Holder);
            }
            while ((object)GetNonIndexableItemStatisticsCompletedLocal != (object)Holder);
        }
        // The remove on cp follows the same pattern.
        remove {
            GetNonIndexableItemStatisticsCompletedEventHandler GetNonIndexableItemStatisticsCompletedLocal = cp;
            GetNonIndexableItemStatisticsCompletedEventHandler Holder;
            do {
                Holder = GetNonIndexableItemStatisticsCompletedLocal;
                GetNonIndexableItemStatisticsCompletedEventHandler NewValue = ((GetNonIndexableItemStatisticsCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetNonIndexableItemStatisticsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cp, NewValue, Holder);
            }
            while ((object)GetNonIndexableItemStatisticsCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetNonIndexableItemDetailsCompletedEventHandler GetNonIndexableItemDetailsCompleted {
        // This event is backed by field cq.
        add {
            GetNonIndexableItemDetailsCompletedEventHandler GetNonIndexableItemDetailsCompletedLocal = cq;
            GetNonIndexableItemDetailsCompletedEventHandler Holder;
            do {
                Holder = GetNonIndexableItemDetailsCompletedLocal;
                GetNonIndexableItemDetailsCompletedEventHandler NewValue = ((GetNonIndexableItemDetailsCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                GetNonIndexableItemDetailsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cq, NewValue, Holder);
            }
            while ((object)GetNonIndexableItemDetailsCompletedLocal != (object)Holder);
        }
        // The remove on cq: if the handler is not subscribed, the accessor returns after one pass.
        remove {
            GetNonIndexableItemDetailsCompletedEventHandler GetNonIndexableItemDetailsCompletedLocal = cq;
            GetNonIndexableItemDetailsCompletedEventHandler Holder;
            do {
                Holder = GetNonIndexableItemDetailsCompletedLocal;
                GetNonIndexableItemDetailsCompletedEventHandler NewValue = ((GetNonIndexableItemDetailsCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetNonIndexableItemDetailsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cq, NewValue, Holder);
            }
            while ((object)GetNonIndexableItemDetailsCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event MarkAllItemsAsReadCompletedEventHandler MarkAllItemsAsReadCompleted {
        // This event is backed by field cr.
        add {
            MarkAllItemsAsReadCompletedEventHandler MarkAllItemsAsReadCompletedLocal = cr;
            MarkAllItemsAsReadCompletedEventHandler Holder;
            do {
                Holder = MarkAllItemsAsReadCompletedLocal;
                MarkAllItemsAsReadCompletedEventHandler NewValue = ((MarkAllItemsAsReadCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                MarkAllItemsAsReadCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cr, NewValue, Holder);
            }
            while ((object)MarkAllItemsAsReadCompletedLocal != (object)Holder);
        }
        // The remove on cr follows the same pattern.
        remove {
            MarkAllItemsAsReadCompletedEventHandler MarkAllItemsAsReadCompletedLocal = cr;
            MarkAllItemsAsReadCompletedEventHandler Holder;
            do {
                Holder = MarkAllItemsAsReadCompletedLocal;
                MarkAllItemsAsReadCompletedEventHandler NewValue = ((MarkAllItemsAsReadCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                MarkAllItemsAsReadCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cr, NewValue, Holder);
            }
            while ((object)MarkAllItemsAsReadCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event MarkAsJunkCompletedEventHandler MarkAsJunkCompleted {
        // This event is backed by field cs.
        add {
            MarkAsJunkCompletedEventHandler MarkAsJunkCompletedLocal = cs;
            MarkAsJunkCompletedEventHandler Holder;
            do {
                Holder = MarkAsJunkCompletedLocal;
                MarkAsJunkCompletedEventHandler NewValue = ((MarkAsJunkCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                MarkAsJunkCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cs, NewValue, Holder);
            }
            while ((object)MarkAsJunkCompletedLocal != (object)Holder);
        }
        // The remove on cs follows the same pattern.
        remove {
            MarkAsJunkCompletedEventHandler MarkAsJunkCompletedLocal = cs;
            MarkAsJunkCompletedEventHandler Holder;
            do {
                Holder = MarkAsJunkCompletedLocal;
                MarkAsJunkCompletedEventHandler NewValue = ((MarkAsJunkCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                MarkAsJunkCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cs, NewValue, Holder);
            }
            while ((object)MarkAsJunkCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetAppManifestsCompletedEventHandler GetAppManifestsCompleted {
        // This event is backed by field ct.
        add {
            GetAppManifestsCompletedEventHandler GetAppManifestsCompletedLocal = ct;
            GetAppManifestsCompletedEventHandler Holder;
            do {
                Holder = GetAppManifestsCompletedLocal;
                GetAppManifestsCompletedEventHandler NewValue = ((GetAppManifestsCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                GetAppManifestsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref ct, NewValue, Holder);
            }
            while ((object)GetAppManifestsCompletedLocal != (object)Holder);
        }
        // The remove on ct follows the same pattern.
        remove {
            GetAppManifestsCompletedEventHandler GetAppManifestsCompletedLocal = ct;
            GetAppManifestsCompletedEventHandler Holder;
            do {
                Holder = GetAppManifestsCompletedLocal;
                GetAppManifestsCompletedEventHandler NewValue = ((GetAppManifestsCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetAppManifestsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref ct, NewValue, Holder);
            }
            while ((object)GetAppManifestsCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event AddNewImContactToGroupCompletedEventHandler AddNewImContactToGroupCompleted {
        // This event is backed by field cu.
        add {
            AddNewImContactToGroupCompletedEventHandler AddNewImContactToGroupCompletedLocal = cu;
            AddNewImContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddNewImContactToGroupCompletedLocal;
                AddNewImContactToGroupCompletedEventHandler NewValue = ((AddNewImContactToGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                AddNewImContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cu, NewValue, Holder);
            }
            while ((object)AddNewImContactToGroupCompletedLocal != (object)Holder);
        }
        // The remove on cu follows the same pattern.
        remove {
            AddNewImContactToGroupCompletedEventHandler AddNewImContactToGroupCompletedLocal = cu;
            AddNewImContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddNewImContactToGroupCompletedLocal;
                AddNewImContactToGroupCompletedEventHandler NewValue = ((AddNewImContactToGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                AddNewImContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cu, NewValue, Holder);
            }
            while ((object)AddNewImContactToGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event AddNewTelUriContactToGroupCompletedEventHandler AddNewTelUriContactToGroupCompleted {
        // This event is backed by field cv.
        add {
            AddNewTelUriContactToGroupCompletedEventHandler AddNewTelUriContactToGroupCompletedLocal = cv;
            AddNewTelUriContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddNewTelUriContactToGroupCompletedLocal;
                AddNewTelUriContactToGroupCompletedEventHandler NewValue = ((AddNewTelUriContactToGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                AddNewTelUriContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cv, NewValue, Holder);
            }
            while ((object)AddNewTelUriContactToGroupCompletedLocal != (object)Holder);
        }
        // The remove on cv follows the same pattern.
        remove {
            AddNewTelUriContactToGroupCompletedEventHandler AddNewTelUriContactToGroupCompletedLocal = cv;
            AddNewTelUriContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddNewTelUriContactToGroupCompletedLocal;
                AddNewTelUriContactToGroupCompletedEventHandler NewValue = ((AddNewTelUriContactToGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                AddNewTelUriContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cv, NewValue, Holder);
            }
            while ((object)AddNewTelUriContactToGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event AddImContactToGroupCompletedEventHandler AddImContactToGroupCompleted {
        // This event is backed by field cw.
        add {
            AddImContactToGroupCompletedEventHandler AddImContactToGroupCompletedLocal = cw;
            AddImContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddImContactToGroupCompletedLocal;
                AddImContactToGroupCompletedEventHandler NewValue = ((AddImContactToGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                AddImContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cw, NewValue, Holder);
            }
            while ((object)AddImContactToGroupCompletedLocal != (object)Holder);
        }
        // The remove on cw follows the same pattern.
        remove {
            AddImContactToGroupCompletedEventHandler AddImContactToGroupCompletedLocal = cw;
            AddImContactToGroupCompletedEventHandler Holder;
            do {
                Holder = AddImContactToGroupCompletedLocal;
                AddImContactToGroupCompletedEventHandler NewValue = ((AddImContactToGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                AddImContactToGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cw, NewValue, Holder);
            }
            while ((object)AddImContactToGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event RemoveImContactFromGroupCompletedEventHandler RemoveImContactFromGroupCompleted {
        // This event is backed by field cx.
        add {
            RemoveImContactFromGroupCompletedEventHandler RemoveImContactFromGroupCompletedLocal = cx;
            RemoveImContactFromGroupCompletedEventHandler Holder;
            do {
                Holder = RemoveImContactFromGroupCompletedLocal;
                RemoveImContactFromGroupCompletedEventHandler NewValue = ((RemoveImContactFromGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                RemoveImContactFromGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cx, NewValue, Holder);
            }
            while ((object)RemoveImContactFromGroupCompletedLocal != (object)Holder);
        }
        // The remove on cx follows the same pattern.
        remove {
            RemoveImContactFromGroupCompletedEventHandler RemoveImContactFromGroupCompletedLocal = cx;
            RemoveImContactFromGroupCompletedEventHandler Holder;
            do {
                Holder = RemoveImContactFromGroupCompletedLocal;
                RemoveImContactFromGroupCompletedEventHandler NewValue = ((RemoveImContactFromGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                RemoveImContactFromGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cx, NewValue, Holder);
            }
            while ((object)RemoveImContactFromGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event AddImGroupCompletedEventHandler AddImGroupCompleted {
        // This event is backed by field cy.
        add {
            AddImGroupCompletedEventHandler AddImGroupCompletedLocal = cy;
            AddImGroupCompletedEventHandler Holder;
            do {
                Holder = AddImGroupCompletedLocal;
                AddImGroupCompletedEventHandler NewValue = ((AddImGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                AddImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cy, NewValue, Holder);
            }
            while ((object)AddImGroupCompletedLocal != (object)Holder);
        }
        // The remove on cy follows the same pattern.
        remove {
            AddImGroupCompletedEventHandler AddImGroupCompletedLocal = cy;
            AddImGroupCompletedEventHandler Holder;
            do {
                Holder = AddImGroupCompletedLocal;
                AddImGroupCompletedEventHandler NewValue = ((AddImGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                AddImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cy, NewValue, Holder);
            }
            while ((object)AddImGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event AddDistributionGroupToImListCompletedEventHandler AddDistributionGroupToImListCompleted {
        // This event is backed by field cz.
        add {
            AddDistributionGroupToImListCompletedEventHandler AddDistributionGroupToImListCompletedLocal = cz;
            AddDistributionGroupToImListCompletedEventHandler Holder;
            do {
                Holder = AddDistributionGroupToImListCompletedLocal;
                AddDistributionGroupToImListCompletedEventHandler NewValue = ((AddDistributionGroupToImListCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                AddDistributionGroupToImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cz, NewValue, Holder);
            }
            while ((object)AddDistributionGroupToImListCompletedLocal != (object)Holder);
        }
        // The remove on cz follows the same pattern.
        remove {
            AddDistributionGroupToImListCompletedEventHandler AddDistributionGroupToImListCompletedLocal = cz;
            AddDistributionGroupToImListCompletedEventHandler Holder;
            do {
                Holder = AddDistributionGroupToImListCompletedLocal;
                AddDistributionGroupToImListCompletedEventHandler NewValue = ((AddDistributionGroupToImListCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                AddDistributionGroupToImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref cz, NewValue, Holder);
            }
            while ((object)AddDistributionGroupToImListCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetImItemListCompletedEventHandler GetImItemListCompleted {
        // This event is backed by field da.
        add {
            GetImItemListCompletedEventHandler GetImItemListCompletedLocal = da;
            GetImItemListCompletedEventHandler Holder;
            do {
                Holder = GetImItemListCompletedLocal;
                GetImItemListCompletedEventHandler NewValue = ((GetImItemListCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                GetImItemListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref da, NewValue, Holder);
            }
            while ((object)GetImItemListCompletedLocal != (object)Holder);
        }
        // The remove on da follows the same pattern.
        remove {
            GetImItemListCompletedEventHandler GetImItemListCompletedLocal = da;
            GetImItemListCompletedEventHandler Holder;
            do {
                Holder = GetImItemListCompletedLocal;
                GetImItemListCompletedEventHandler NewValue = ((GetImItemListCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetImItemListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref da, NewValue, Holder);
            }
            while ((object)GetImItemListCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetImItemsCompletedEventHandler GetImItemsCompleted {
        // This event is backed by field db.
        add {
            GetImItemsCompletedEventHandler GetImItemsCompletedLocal = db;
            GetImItemsCompletedEventHandler Holder;
            do {
                Holder = GetImItemsCompletedLocal;
                GetImItemsCompletedEventHandler NewValue = ((GetImItemsCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                GetImItemsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref db, NewValue, Holder);
            }
            while ((object)GetImItemsCompletedLocal != (object)Holder);
        }
        // The remove on db follows the same pattern.
        remove {
            GetImItemsCompletedEventHandler GetImItemsCompletedLocal = db;
            GetImItemsCompletedEventHandler Holder;
            do {
                Holder = GetImItemsCompletedLocal;
                GetImItemsCompletedEventHandler NewValue = ((GetImItemsCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetImItemsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref db, NewValue, Holder);
            }
            while ((object)GetImItemsCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event RemoveContactFromImListCompletedEventHandler RemoveContactFromImListCompleted {
        // This event is backed by field dc.
        add {
            RemoveContactFromImListCompletedEventHandler RemoveContactFromImListCompletedLocal = dc;
            RemoveContactFromImListCompletedEventHandler Holder;
            do {
                Holder = RemoveContactFromImListCompletedLocal;
                RemoveContactFromImListCompletedEventHandler NewValue = ((RemoveContactFromImListCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                RemoveContactFromImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dc, NewValue, Holder);
            }
            while ((object)RemoveContactFromImListCompletedLocal != (object)Holder);
        }
        // The remove on dc follows the same pattern.
        remove {
            RemoveContactFromImListCompletedEventHandler RemoveContactFromImListCompletedLocal = dc;
            RemoveContactFromImListCompletedEventHandler Holder;
            do {
                Holder = RemoveContactFromImListCompletedLocal;
                RemoveContactFromImListCompletedEventHandler NewValue = ((RemoveContactFromImListCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                RemoveContactFromImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dc, NewValue, Holder);
            }
            while ((object)RemoveContactFromImListCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event RemoveDistributionGroupFromImListCompletedEventHandler RemoveDistributionGroupFromImListCompleted {
        // This event is backed by field dd.
        add {
            RemoveDistributionGroupFromImListCompletedEventHandler RemoveDistributionGroupFromImListCompletedLocal = dd;
            RemoveDistributionGroupFromImListCompletedEventHandler Holder;
            do {
                Holder = RemoveDistributionGroupFromImListCompletedLocal;
                RemoveDistributionGroupFromImListCompletedEventHandler NewValue = ((RemoveDistributionGroupFromImListCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                RemoveDistributionGroupFromImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dd, NewValue, Holder);
            }
            while ((object)RemoveDistributionGroupFromImListCompletedLocal != (object)Holder);
        }
        // The remove on dd follows the same pattern.
        remove {
            RemoveDistributionGroupFromImListCompletedEventHandler RemoveDistributionGroupFromImListCompletedLocal = dd;
            RemoveDistributionGroupFromImListCompletedEventHandler Holder;
            do {
                Holder = RemoveDistributionGroupFromImListCompletedLocal;
                RemoveDistributionGroupFromImListCompletedEventHandler NewValue = ((RemoveDistributionGroupFromImListCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                RemoveDistributionGroupFromImListCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dd, NewValue, Holder);
            }
            while ((object)RemoveDistributionGroupFromImListCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event RemoveImGroupCompletedEventHandler RemoveImGroupCompleted {
        // This event is backed by field de.
        add {
            RemoveImGroupCompletedEventHandler RemoveImGroupCompletedLocal = de;
            RemoveImGroupCompletedEventHandler Holder;
            do {
                Holder = RemoveImGroupCompletedLocal;
                RemoveImGroupCompletedEventHandler NewValue = ((RemoveImGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                RemoveImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref de, NewValue, Holder);
            }
            while ((object)RemoveImGroupCompletedLocal != (object)Holder);
        }
        // The remove on de follows the same pattern.
        remove {
            RemoveImGroupCompletedEventHandler RemoveImGroupCompletedLocal = de;
            RemoveImGroupCompletedEventHandler Holder;
            do {
                Holder = RemoveImGroupCompletedLocal;
                RemoveImGroupCompletedEventHandler NewValue = ((RemoveImGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                RemoveImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref de, NewValue, Holder);
            }
            while ((object)RemoveImGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event SetImGroupCompletedEventHandler SetImGroupCompleted {
        // This event is backed by field df.
        add {
            SetImGroupCompletedEventHandler SetImGroupCompletedLocal = df;
            SetImGroupCompletedEventHandler Holder;
            do {
                Holder = SetImGroupCompletedLocal;
                SetImGroupCompletedEventHandler NewValue = ((SetImGroupCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                SetImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref df, NewValue, Holder);
            }
            while ((object)SetImGroupCompletedLocal != (object)Holder);
        }
        // The remove on df follows the same pattern.
        remove {
            SetImGroupCompletedEventHandler SetImGroupCompletedLocal = df;
            SetImGroupCompletedEventHandler Holder;
            do {
                Holder = SetImGroupCompletedLocal;
                SetImGroupCompletedEventHandler NewValue = ((SetImGroupCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                SetImGroupCompletedLocal = System.Threading.Interlocked.CompareExchange(ref df, NewValue, Holder);
            }
            while ((object)SetImGroupCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event SetImListMigrationCompletedCompletedEventHandler SetImListMigrationCompletedCompleted {
        // This event is backed by field dg. The doubled "Completed" in its name is part of the
        // name used throughout this event and its handler type.
        add {
            SetImListMigrationCompletedCompletedEventHandler SetImListMigrationCompletedCompletedLocal = dg;
            SetImListMigrationCompletedCompletedEventHandler Holder;
            do {
                Holder = SetImListMigrationCompletedCompletedLocal;
                SetImListMigrationCompletedCompletedEventHandler NewValue = ((SetImListMigrationCompletedCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                SetImListMigrationCompletedCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dg, NewValue, Holder);
            }
            while ((object)SetImListMigrationCompletedCompletedLocal != (object)Holder);
        }
        // The remove on dg follows the same pattern.
        remove {
            SetImListMigrationCompletedCompletedEventHandler SetImListMigrationCompletedCompletedLocal = dg;
            SetImListMigrationCompletedCompletedEventHandler Holder;
            do {
                Holder = SetImListMigrationCompletedCompletedLocal;
                SetImListMigrationCompletedCompletedEventHandler NewValue = ((SetImListMigrationCompletedCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                SetImListMigrationCompletedCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dg, NewValue, Holder);
            }
            while ((object)SetImListMigrationCompletedCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event GetUserRetentionPolicyTagsCompletedEventHandler GetUserRetentionPolicyTagsCompleted {
        // This event is backed by field dh.
        add {
            GetUserRetentionPolicyTagsCompletedEventHandler GetUserRetentionPolicyTagsCompletedLocal = dh;
            GetUserRetentionPolicyTagsCompletedEventHandler Holder;
            do {
                Holder = GetUserRetentionPolicyTagsCompletedLocal;
                GetUserRetentionPolicyTagsCompletedEventHandler NewValue = ((GetUserRetentionPolicyTagsCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                GetUserRetentionPolicyTagsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dh, NewValue, Holder);
            }
            while ((object)GetUserRetentionPolicyTagsCompletedLocal != (object)Holder);
        }
        // The remove on dh follows the same pattern.
        remove {
            GetUserRetentionPolicyTagsCompletedEventHandler GetUserRetentionPolicyTagsCompletedLocal = dh;
            GetUserRetentionPolicyTagsCompletedEventHandler Holder;
            do {
                Holder = GetUserRetentionPolicyTagsCompletedLocal;
                GetUserRetentionPolicyTagsCompletedEventHandler NewValue = ((GetUserRetentionPolicyTagsCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                GetUserRetentionPolicyTagsCompletedLocal = System.Threading.Interlocked.CompareExchange(ref dh, NewValue, Holder);
            }
            while ((object)GetUserRetentionPolicyTagsCompletedLocal != (object)Holder);
        }
    }
    
    /// <remarks/>
    public event InstallAppCompletedEventHandler InstallAppCompleted {
        // This event is backed by field di.
        add {
            InstallAppCompletedEventHandler InstallAppCompletedLocal = di;
            InstallAppCompletedEventHandler Holder;
            do {
                Holder = InstallAppCompletedLocal;
                InstallAppCompletedEventHandler NewValue = ((InstallAppCompletedEventHandler)(System.Delegate.Combine(Holder, value)));
                InstallAppCompletedLocal = System.Threading.Interlocked.CompareExchange(ref di, NewValue, Holder);
            }
            while ((object)InstallAppCompletedLocal != (object)Holder);
        }
        // The remove on di follows the same pattern. An event with no handlers left holds null,
        // the same as one that was never subscribed.
        remove {
            InstallAppCompletedEventHandler InstallAppCompletedLocal = di;
            InstallAppCompletedEventHandler Holder;
            do {
                Holder = InstallAppCompletedLocal;
                InstallAppCompletedEventHandler NewValue = ((InstallAppCompletedEventHandler)(System.Delegate.Remove(Holder, value)));
                InstallAppCompletedLocal = System.Threading.Interlocked.CompareExchange(ref di, NewValue, Holder);
            }
            while ((object)InstallAppCompletedLocal != (object)Holder);
        }
    }
}
}
