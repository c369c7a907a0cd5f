SELECT * FROM {0}AuditCurve WHERE EquipmentID = @equipmentID
