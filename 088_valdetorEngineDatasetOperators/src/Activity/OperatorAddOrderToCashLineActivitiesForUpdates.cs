using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.OrderToCash;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Activity { 
    public class OperatorAddOrderToCashLineActivitiesForUpdates : IEnrichmentOperator
    {
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings = null)
        {
            //Get all 'UpdateSalesOrderLine' activities 
            var updateActivities = log.CaseView.GetAllEvents().Where(e => e.Activity == OrderToCashStandardActivities.UpdateSalesOrderLine.Name);
            // Reserves three extra rows per update event across the whole log. For example, 5
            // updates reserve 15 rows on top of the current capacity.
            var eventsToAddCount = 3 * updateActivities.Count(); // The '3' is the number of update events to add for each line item.

            // Returning here leaves the table capacity and the case view untouched when the log
            // holds no updates.
            if (eventsToAddCount == 0)
            {
                return log;
            }

            // Capacity is raised before any cloning, so GetNextAvailableRow can hand out rows
            // while the cases are being walked.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + eventsToAddCount);

            // Only cases that contain at least one update are visited. Other cases keep their
            // events as they are.
            foreach (var caseRow in log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == OrderToCashStandardActivities.UpdateSalesOrderLine.Name)))
            {
                //Get all  'Update' line events for the current case
                var allCurrentUpdateEvents = caseRow.Events.Where(e => e.Activity == OrderToCashStandardActivities.UpdateSalesOrderLine.Name).ToArray();
                //Update items are already sorted by timestamps & itemIndex ascending if we came up to this point
                if (allCurrentUpdateEvents.Any())
                {

                    //Get the create event for this case
                    var createEvent = caseRow.Events.Where(e => e.Activity == OrderToCashStandardActivities.CreateSalesOrderLine.Name).FirstOrDefault();

                    // Clone the update node with a different UpdateOrderLine activity name for this update
                    foreach (var curUpdateEvent in allCurrentUpdateEvents)
                    {
                        var addNewEventRow = false;
                        // The counter restarts for each update event. The first changed attribute
                        // therefore reuses that event's own row, and every further change gets a
                        // cloned row.
                        int counter = 0;
                        //Add 'valdetor_update_sales_order_value' event only if there is a difference of TotalLineValue compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.TotalLineValue.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.TotalLineValue.EventName)))
                        {
                            addNewEventRow = true;
                            // The order of these checks decides which activity the original row is
                            // renamed to. Here the value change takes the original row whenever it
                            // applies.
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateSalesOrderValue.Name, counter);
                        }

                        //Add 'valdetor_update_sales_order_currency' event only if there is a difference of the Currency compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.Currency.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.Currency.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateSalesOrderCurrency.Name, counter);
                        }

                        //Add 'valdetor_update_sales_order_quantity' event only if there is a difference of the 'orderQuantity' compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.Quantity.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.Quantity.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateSalesOrderQuantity.Name, counter);
                        }

                        //Add 'valdetor_update_sales_order_item_name' event only if there is a difference of the ItemName compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.ItemName.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.ItemName.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateSalesOrderItem.Name, counter);
                        }

                        //Add 'valdetor_update_requested_delivery_date' event only if there is a difference of the Requested Delivery Date compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.RequestedDeliveryDate.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.RequestedDeliveryDate.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateRequestedDeliveryDate.Name, counter);
                        }

                        //Add 'valdetor_update_estimated_delivery_shipping' event only if there is a difference of the Estimated Delivery Date or Estimated Shipping Date compared from previous one
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.EstimatedDeliveryDate.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.EstimatedDeliveryDate.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateEstimatedDeliveryDate.Name, counter);
                        }
                        // Delivery and shipping dates are checked separately. One update where
                        // both changed yields two events, one per date.
                        if (createEvent != null && (createEvent.GetValue(OrderToCashStandardAttributes.EstimatedShippingDate.EventName) != curUpdateEvent.GetValue(OrderToCashStandardAttributes.EstimatedShippingDate.EventName)))
                        {
                            addNewEventRow = true;
                            counter = UpdateOrAddNewEventRow(log, caseRow, curUpdateEvent, OrderToCashStandardActivities.UpdateEstimatedShippingDate.Name, counter);
                        }

                        //Now remove the current update activity because there was no difference in the compared attributes
                        if (addNewEventRow == false)
                        {
                            // An update with none of the compared attributes changed is taken out
                            // of the case and hidden.
                            RemoveEventRow(caseRow, curUpdateEvent);
                        }

                        // From here on, each update is compared with the update before it rather
                        // than with the creation event. This holds even when the previous update
                        // was removed for having no changes. If the case has no creation event,
                        // nothing is added for its first update and that update is removed. It
                        // then becomes the baseline for the next one.
                        createEvent = curUpdateEvent;
                    }
                }
            }

            //log.EventTable is a super table where we need to resize the row capacity once all the new events have been added.
            log.EventTable.ShrinkRowCapacity();
            // The case view is rebuilt so that the renamed, cloned and hidden rows show up in each
            // case's event list.
            log.GenerateCaseView(false);

            return log;
        }

        private static void RemoveEventRow(SuperCaseRow caseRow, SuperEventRow deleteEventRow)
        {
            // The event is detached from its case and also hidden in the event table.
            caseRow.RemoveEvent(deleteEventRow);
            deleteEventRow.HideThisEvent();
        }

        private static int UpdateOrAddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow curEventRow, string newActivityName, int counter)
        {
            SuperEventRow newEventRow;
            // A zero counter means no activity has been assigned for this update yet. The existing
            // row is renamed in place instead of adding one, so an update with a single change
            // keeps its row count.
            if (counter == 0)
            {
                //Use the current update node as the new node
                newEventRow = curEventRow;
            }
            else
            {
                //clone the 'UpdateSalesOrderLine' Activity to create a new event node
                newEventRow = log.EventTable.GetNextAvailableRow(caseRow);

                // Copy values from the source event to the target event with new activity
                foreach (var column in log.EventTable.ColumnList)
                {
                    // Only stored columns are copied. Calculated columns are left for the table to
                    // derive.
                    if (column.IsCalculated == false)
                    {
                        newEventRow.SetValue(column.ColumnName, curEventRow.GetValue(column.ColumnName));
                    }
                }
            }

            // This throws before any activity is written if the event table has no activity column
            // configured.
            ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
            newEventRow.SetValue(log.EventTable.ActivityColumnName, newActivityName);

            // Returning the incremented count makes the next change for the same update clone a
            // new row.
            counter++;
            return counter;
        }

        /// <summary>
        /// Always reports not calculated, so the operator runs on every enrichment pass.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {

        }

        /// <summary>
        /// This operator has no settings, so nothing is saved or loaded.
        /// </summary>
        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
