SELECT * FROM {0}Area WHERE ID IN (SELECT AreaID FROM {0}AreaEquipment WHERE EquipmentID = @equipmentID)
