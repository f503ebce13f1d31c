/*
 * An attached bindable property lets XAML give a Telerik RadListView one group descriptor, which
 * is applied only while the list has items. Setting the first descriptor subscribes a handler to the
 * list's PropertyChanged; changing it removes the old one from the list's group descriptors. On every
 * later ItemsSource change, that handler adds the descriptor when the new source is a non-empty IList
 * and removes it otherwise. Grouping therefore starts at the next ItemsSource change, not at the
 * moment the descriptor is set. Attaching the property to anything other than a RadListView throws,
 * because the "as" cast yields null.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace ActionCenter.Helpers
{
    /// <summary>
    /// Group descriptor behavior.
    /// </summary>
    public class GroupDescriptorBehavior
    {
        /// <summary>
        /// The descriptor bindable property.
        /// </summary>
        public static readonly BindableProperty DescriptorProperty = BindableProperty.CreateAttached<GroupDescriptorBehavior, GroupDescriptorBase>(bindable => GetDescriptor(bindable), default(GroupDescriptorBase), BindingMode.OneWay, propertyChanged: (b, o, n) => OnDescriptorChanged(b, o, n));

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        /// <returns>The descriptor.</returns>
        /// <param name="bo">Binable object.</param>
        public static GroupDescriptorBase GetDescriptor(BindableObject bo)
        {
            // The cast matches the property's declared type GroupDescriptorBase, so a null stored
            // value comes back as null.
            return (GroupDescriptorBase)bo.GetValue(DescriptorProperty);
        }

        /// <summary>
        /// Sets the descriptor.
        /// </summary>
        /// <param name="bo">Bindable object.</param>
        /// <param name="value">Value.</param>
        public static void SetDescriptor(BindableObject bo, GroupDescriptorBase value)
        {
            bo.SetValue(DescriptorProperty, value);
        }

        /// <summary>
        /// Called when the descriptor changes; keeps the list's group descriptors in step with its items source.
        /// </summary>
        /// <param name="bo">Bindable object.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        public static void OnDescriptorChanged(BindableObject bo, GroupDescriptorBase oldValue, GroupDescriptorBase newValue)
        {
            if (oldValue != null)
            {
                (bo as RadListView).GroupDescriptors.Remove(oldValue);
                return;
            }
            (bo as RadListView).PropertyChanged += (object o, PropertyChangedEventArgs e) =>
            {
                // The handler reads the descriptor fresh each time, so it always applies the
                // currently attached value.
                var sender = o as RadListView;
                // Every other property change on the list is ignored.
                if (e.PropertyName != RadListView.ItemsSourceProperty.PropertyName)
                    return;

                // check if items are added
                var iList = sender.ItemsSource as IList;
                // A null source or one that is not an IList counts as empty. For example, a List
                // with 3 items adds the descriptor, while an empty List or a plain IEnumerable
                // removes it.
                if (iList?.Count > 0)
                {
                    var descriptor = GetDescriptor(sender);
                    // The Contains check stops the same descriptor from being added twice when
                    // ItemsSource is reassigned to another non-empty list.
                    if (descriptor != null && !sender.GroupDescriptors.Contains(descriptor))
                    {
                        sender.GroupDescriptors.Add(descriptor);
                    }
                }
                else
                {
                    var descriptor = GetDescriptor(sender);
                    if (descriptor != null)
                    {
                        sender.GroupDescriptors.Remove(descriptor);
                    }
                }
            };
        }
    }
}
