/*
 * Pairs a topic string with a Qos byte for one subscription.
 */
namespace JalbeDex.ApplicationCore.Messaging;

internal record TopicSubscription(string Topic, byte Qos);
