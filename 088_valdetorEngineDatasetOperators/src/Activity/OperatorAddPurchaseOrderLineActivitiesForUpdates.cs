using System;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.ProcureToPay;
using System.Linq;


namespace valdetor.Engine.DatasetOperators.Activity
{
  /// <summary>
  /// Splits generic purchase order line updates into specific change activities, comparing each
  /// update with the version before it in the same case.
  /// </summary>
  public class OperatorAddPurchaseOrderLineActivitiesForUpdates : IEnrichmentOperator
  {
    
    public string OperatorName => GetType().Name;

    
    /// <summary>
    /// Relabels update events in place, adds copied rows when one update changed several fields,
    /// and hides updates where no change was detected.
    /// </summary>
    public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
      //One pass to identify the size of the events we will need to create, as we do not use the slow add bla method.

      long rowCapacityNeeded = log.CaseView.GetAllEvents().Where(e => e.Activity == ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name).Count() * 3;

      // A log without update events is returned untouched, before any row capacity is reserved.
      if (rowCapacityNeeded == 0)
      {
        return log;
      }
      //create space for up to all events. Some will not be added
      log.EventTable.ExpandRowCapacity((int)(log.EventTable.RowCapacity + rowCapacityNeeded));

      var anyCaseProcessed = false;
      // Only cases holding at least one update event are visited, so reaching the loop body means
      // the log had update events.
      foreach (var caseRow in log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name)))
      {
        anyCaseProcessed = true;

        //All Update Purchase Order Line events
        var purchaseOrderLineEvents = caseRow.Events.Where(e => e.Activity == ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name).ToArray();

        if (purchaseOrderLineEvents.Any())
        {
          // The first update is compared with the creation event. If a case has no creation event,
          // the first update is hidden and later updates are compared with the update before them.
          var baseCreationEventRow = caseRow.Events.FirstOrDefault(e => e.Activity == ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name);

          foreach (var curEvent in purchaseOrderLineEvents)
          {
            // rowAdded decides whether the update stays visible. numberOfRowsAdded decides whether
            // the next detected change relabels the original row or needs a new row.
            var rowAdded = false;
            var numberOfRowsAdded = 0;

            //Check if item cost value is different
            if (baseCreationEventRow != null)
            {
              // A field that is null on either side never counts as a change.
              if (baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ItemCost.EventName) != null &&
                  curEvent.GetValue(ProcureToPayStandardAttributes.ItemCost.EventName) != null &&
                  baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ItemCost.EventName) !=
                  curEvent.GetValue(ProcureToPayStandardAttributes.ItemCost.EventName))
              {
                rowAdded = true;
                numberOfRowsAdded = UpdateOrAddNewEventRow(log, caseRow, curEvent, ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name, numberOfRowsAdded);
              }

              //Check if currency value is different
              if (baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.Currency.EventName) != null &&
                  curEvent.GetValue(ProcureToPayStandardAttributes.Currency.EventName) != null &&
                  baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.Currency.EventName) !=
                  curEvent.GetValue(ProcureToPayStandardAttributes.Currency.EventName))
              {
                rowAdded = true;
                numberOfRowsAdded = UpdateOrAddNewEventRow(log, caseRow, curEvent, ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name, numberOfRowsAdded);
              }

              //Check if item name value is different
              if (baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ItemName.EventName) != null &&
                  curEvent.GetValue(ProcureToPayStandardAttributes.ItemName.EventName) != null &&
                  baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ItemName.EventName) !=
                  curEvent.GetValue(ProcureToPayStandardAttributes.ItemName.EventName))
              {
                rowAdded = true;
                numberOfRowsAdded= UpdateOrAddNewEventRow(log, caseRow, curEvent, ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name, numberOfRowsAdded);
              }

              //Check if quantity value is different
              if (baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.Quantity.EventName) != null &&
                  curEvent.GetValue(ProcureToPayStandardAttributes.Quantity.EventName) != null &&
                  baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.Quantity.EventName) !=
                  curEvent.GetValue(ProcureToPayStandardAttributes.Quantity.EventName))
              {
                rowAdded = true;
                numberOfRowsAdded = UpdateOrAddNewEventRow(log, caseRow, curEvent, ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name, numberOfRowsAdded);
              }

              //Check if expected delivery date value is different
              if (baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName) != null &&
                  curEvent.GetValue(ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName) != null &&
                  baseCreationEventRow.GetValue(ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName) !=
                  curEvent.GetValue(ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName))
              {
                rowAdded = true;
                numberOfRowsAdded = UpdateOrAddNewEventRow(log, caseRow, curEvent, ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name, numberOfRowsAdded);
              }

            }

            //remove those events not used in timeline
            if (!rowAdded)
              RemoveEventRow(log, caseRow, curEvent);

            // The baseline moves forward, so the next update is compared with this one rather than
            // with the creation event.
            baseCreationEventRow = curEvent;
          }
        }
      }

      // Rows were reserved only when update events exist, so a matching case is always reached and
      // the shrink below runs.
      if (!anyCaseProcessed)
      {
        return log;
      }

      //If the table is empty, sometimes it will not remove all events correctly, for some reason. If we never got to 
      //adding a single event shrink this back to 0 so it is returned to an empty case table.
      log.EventTable.ShrinkRowCapacity();
      log.GenerateCaseView(false);
      return log;
    }

    private void RemoveEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow deleteEventRow)
    {
      caseRow.RemoveEvent(deleteEventRow);
      // The event is detached from its case and hidden but stays in the event table.
      deleteEventRow.HideThisEvent();
    }

    /// <summary>
    /// Returns counter plus one. For an update that changed price and quantity, the original row
    /// becomes the price change (counter 0 to 1), and a copied row becomes the quantity change (1
    /// to 2).
    /// </summary>
    private static int UpdateOrAddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow curEventRow,
      string newActivityName, int counter)
    {
      SuperEventRow newEventRow;
      if (counter == 0)
      {
        // The first detected change reuses the update event itself, so no row is added for a
        // single change.
        newEventRow = curEventRow;
      }
      else
      {
        newEventRow = log.EventTable.GetNextAvailableRow(caseRow);
        
        // Calculated columns are left out of the copy. Every other column is copied so the new row
        // matches the source except for its activity.
        foreach (var column in log.EventTable.ColumnList)
        {
          if (!column.IsCalculated)
          {
            //If I do any kind of fancy checking here, it fails for some unexplainable reason. Just setting everything.
            newEventRow.SetValue(column.ColumnName, curEventRow.GetValue(column.ColumnName));
          }
        }
      }
      // Throws ArgumentNullException when the event table has no activity column name.
      ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);
      newEventRow.SetValue(log.EventTable.ActivityColumnName, newActivityName);
      counter++;
      return counter;
    }

    /// <summary>
    /// Any one relabelled activity present as a case table column counts as already calculated.
    /// </summary>
    public bool IsAlreadyCalculated(SuperLog log)
    {
      if (log.CaseTable.HasColumn(ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name) ||
          log.CaseTable.HasColumn(ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name) ||
          log.CaseTable.HasColumn(ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name) ||
          log.CaseTable.HasColumn(ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name) ||
          log.CaseTable.HasColumn(ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name))
      {
        return true;
      }
      return false;
    }

    public void LoadSettingsFromText(string text)
    {
      // nothing to do here
    }

    public string SaveSettingsToString()
    {  
      // The operator has no settings, so LoadSettingsFromText ignores its input.
      return ValdetorJson.SerializeObject(this);
    }
  }

}
